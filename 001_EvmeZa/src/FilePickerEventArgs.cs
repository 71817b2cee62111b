/*
 * Carries a picked file's bytes, name, extension and size as event data. Each constructor chains
 * to the one with one fewer parameter, so the four-argument form sets every property, and any
 * property left unset stays null or zero.
 */
using System;
namespace EvmeZa {
  public class FilePickerEventArgs:EventArgs {
    public byte[] FileByte { get; set; }
    public String FileName { get; set; }
    public String FileExtension { get; set; }
    public Double FileSize { get; set; }

    public FilePickerEventArgs() {
    }

    public FilePickerEventArgs(byte[] fileByte) {
      this.FileByte = fileByte;
    }

    public FilePickerEventArgs(byte[] fileByte, String fileName):this(fileByte) {
      this.FileName = fileName;
    }

    public FilePickerEventArgs(byte[] fileByte, String fileName, String fileExtension):this(fileByte, fileName) {
      this.FileExtension = fileExtension;
    }

    public FilePickerEventArgs(byte[] fileByte, String fileName, String fileExtension, Double fileSize):this(fileByte, fileName, fileExtension) {
      this.FileSize = fileSize;
    }
  }
}
