/*
 * Value and text pair used for the category and device lists.
 */
namespace Pridabex.LIMS.Models
{
    public class ListItem
    {
        public string Value { get; set; }
        public string Text { get; set; }
    }
}
