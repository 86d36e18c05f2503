namespace DorteFen.Views
{
    /// <summary>
    /// One tab of MyScorePage's TabViewSource: an icon-font glyph and its title.
    /// </summary>
    public class TabViewItem
    {
        public char Glyph { get; set; }
        public string Title { get; set; }
    }
}
