// Stand-in for FontAwesome.Sharp's IconChar: the Font Awesome 6 icon names the program uses, valued by
// their code points. There is no icon font here, so whoever draws them draws a blank placeholder.
namespace FontAwesome.Sharp
{
    public enum IconChar
    {
        None = 0,
        ArrowsRotate = 0xf021,
        Ban = 0xf05e,
        Barcode = 0xf02a,
        CirclePlus = 0xf055,
        ClockRotateLeft = 0xf1da,
        DoorOpen = 0xf52b,
        FileExport = 0xf56e,
        FilePdf = 0xf1c1,
        Filter = 0xf0b0,
        FloppyDisk = 0xf0c7,
        MagnifyingGlass = 0xf002,
        NoteSticky = 0xf249,
        PenToSquare = 0xf044,
        Play = 0xf04b,
        Print = 0xf02f,
        Trash = 0xf1f8,
        User = 0xf007,
    }
}
