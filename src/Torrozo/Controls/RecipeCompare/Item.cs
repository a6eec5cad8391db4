/*
 * Pairs a number string with a name; it has no behaviour.
 */
namespace Torrozo.Controls.RecipeCompare
{
    public class Item
    {
        public string No { get; set; }
        public string Name { get; set; }
    }
}
