/// <summary>
/// File picker modes and the picker's outcome codes. MediaTypeAction runs from 1 to 5, with error
/// set apart at 99.
/// </summary>
public enum EnumFileSelection
{
    ProfileImage,
    ProfileImageWithRemove,
    ImagewithCamera,
    ImageOnly,
    ImageandPDF,
    Mix
}

//Since this related to permission so will put here first
public enum MediaTypeAction
{
    choosefile = 1,
    choosephoto = 2,
    takePhoto = 3,
    removePhoto = 4,
    cancel = 5,
    error = 99
}
