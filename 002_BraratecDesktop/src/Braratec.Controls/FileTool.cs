/*
 * Shows a save dialog that offers a single image type and returns the chosen path, or an empty
 * string when the user cancels or the dialog throws. Both methods take the suggested name from the
 * given path with its extension stripped, and get the title and filter label through
 * LangHelper.GetText, so the text follows the current language.
 */
using Microsoft.Win32;
using System;
using System.IO;

namespace Braratec.Controls
{
    public class FileTool
    {
        public static string ShowSaveImageFileDialog(string path)
        {
            try
            {
                SaveFileDialog dialog = new SaveFileDialog();
                dialog.Title = LangHelper.GetText("保存图片");
                dialog.Filter = "JPEG " + LangHelper.GetText("图片") + "|*.jpg";
                // For a path such as C:\shots\frame.bmp the suggested name is frame, and
                // DefaultExt adds .jpg if the user types no extension.
                dialog.FileName = Path.GetFileNameWithoutExtension(path);
                dialog.DefaultExt = ".jpg";
                var result = dialog.ShowDialog();
                // ShowDialog returns a nullable bool, so only an explicit true counts; false and
                // null both fall through to the empty string.
                if (result == true)
                {
                    return dialog.FileName;
                }
            }
            catch (Exception)
            {
                
            }
            return string.Empty;
        }

        public static string ShowSavePngFileDialog(string path)
        {
            try
            {
                SaveFileDialog dialog = new SaveFileDialog();
                dialog.Title = LangHelper.GetText("保存图片");
                dialog.Filter = "PNG " + LangHelper.GetText("图片") + "|*.png";
                dialog.FileName = Path.GetFileNameWithoutExtension(path);
                dialog.DefaultExt = ".png";
                var result = dialog.ShowDialog();
                if (result == true)
                {
                    return dialog.FileName;
                }
            }
            catch (Exception)
            {
                
            }
            return string.Empty;
        }

    }
}
