/*
 * Exception with a fixed message for XML that the process import cannot recognize.
 */
using System;

namespace WcfDataService.Code.ProcessImport
{
  internal class InvalidProcessExportFileExeption : Exception
  {
    public InvalidProcessExportFileExeption()
      : base("Unrecognized xml document.")
    {
    }
  }
}
