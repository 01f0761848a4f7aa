/*
 * Pairs a caption string with a checked flag and has no behavior.
 */
namespace TallaNix
{
    public class CaptionCheckedPair
    {
        public string Caption { get; set; }
        public bool Checked { get; set; }
    }
}
