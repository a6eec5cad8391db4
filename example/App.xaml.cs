using System.Windows;

namespace RecipeEditorExample
{
    public partial class App : Application
    {
    }
}
