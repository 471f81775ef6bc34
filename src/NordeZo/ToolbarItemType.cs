/*
 * Tags the two kinds of toolbar entry so TypeID can be checked before a cast.
 */
namespace NordeZo
{
    enum ToolbarItemType
    {
        AdList,
        Downloader
    }
}
