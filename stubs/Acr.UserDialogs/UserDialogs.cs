// Stand-in for the Acr.UserDialogs package: alerts are written to standard output and a prompt is answered as a person who dismisses it.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Acr.UserDialogs
{
    public interface IUserDialogs
    {
        void Alert(string message, string title);

        Task AlertAsync(AlertConfig config, CancellationToken? cancelToken = null);

        void Prompt(PromptConfig config);
    }

    public static class UserDialogs
    {
        public static IUserDialogs Instance { get; } = new ConsoleUserDialogs();

        class ConsoleUserDialogs : IUserDialogs
        {
            public void Alert(string message, string title)
            {
                Console.WriteLine("Alert: " + title + ": " + message);
            }

            public Task AlertAsync(AlertConfig config, CancellationToken? cancelToken = null)
            {
                Alert(config.Message, config.Title);
                return Task.CompletedTask;
            }

            /// <summary>
            /// Shows the question and answers Ok = false with the text as it was offered.
            /// </summary>
            public void Prompt(PromptConfig config)
            {
                Console.WriteLine("Prompt: " + config.Title + " " + config.Text + " (dismissed)");
                config.OnAction?.Invoke(new PromptResult(false, config.Text));
            }
        }
    }

    public class AlertConfig
    {
        public string Title { get; set; }

        public string Message { get; set; }
    }

    public class PromptConfig
    {
        public string Title { get; set; }

        public string Text { get; set; }

        public InputType InputType { get; set; }

        public Action<PromptResult> OnAction { get; set; }
    }

    public class PromptResult
    {
        public PromptResult(bool ok, string text)
        {
            Ok = ok;
            Text = text;
        }

        public bool Ok { get; }

        public string Text { get; }
    }

    public enum InputType
    {
        Number
    }
}
