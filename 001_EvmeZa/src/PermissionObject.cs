/// <summary>
/// File picker modes and the picker's outcome codes. MediaTypeAction runs from 1 to 5, with error
/// set apart at 99. The later names are other names of the same values.
/// </summary>
public enum EnumFileSelection
{
    ProfileImage,
    ProfileImageWithRemove,
    ImagewithCamera,
    ImageOnly,
    ImageandPDF,
    Mix,
    SelectFromOnlyByGallery,
    SelectFromByGalleryOrRemove,

    // the Android head's names for the two above
    AppGroup = SelectFromOnlyByGallery,
    Image = SelectFromByGalleryOrRemove
}

//Since this related to permission so will put here first
public enum MediaTypeAction
{
    choosefile = 1,
    choosephoto = 2,
    takePhoto = 3,
    removePhoto = 4,
    cancel = 5,
    error = 99,

    // the Android head's names for a picked photo, a removal, a cancel and a failure
    Photosaved = choosephoto,
    Delete = removePhoto,
    Cancelled = cancel,
    Other = error
}
