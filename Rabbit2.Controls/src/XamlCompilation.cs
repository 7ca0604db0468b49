using Xamarin.Forms.Xaml;

// Every XAML file of this assembly is compiled at build time, DrawNotes too, whose code-behind
// carries no XamlCompilation attribute of its own.
[assembly: XamlCompilation(XamlCompilationOptions.Compile)]
