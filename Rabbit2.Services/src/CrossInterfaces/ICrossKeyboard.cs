/*
 * Contract for showing or hiding the on-screen keyboard from shared code.
 */
namespace Rabbit2.Services.CrossInterfaces
{
    public interface ICrossKeyboard
    {
        void Show();
        void Hide();
    }
}
