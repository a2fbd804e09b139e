/*
 * Shows a modal message box with only an OK button. The icon and localized title depend on the
 * EMsgType passed in. Every string comes from one shared ResourceManager over the
 * OMRON.Kpcm2Resource resources of the executing assembly, which the other settings lists also
 * read.
 */
using System.Text;
using System.Resources;
using System.Reflection;
using System.Windows.Forms;

namespace OMRON
{
    #region リソースクラス

    /// <summary>
    /// リソースクラス
    /// </summary>
    public class ResMng
    {
        /// <summary>
        /// リソースデータ
        /// </summary>
        public static ResourceManager Resource = new ResourceManager("OMRON.Kpcm2Resource", Assembly.GetExecutingAssembly());

        /// <summary>
        /// メッセージの表示
        /// </summary>
        /// <param name="type">メッセージテイプ</param>
        /// <param name="msg">メッセージ</param>
        public static DialogResult ShowMsg(EMsgType type, string msg)
        {
            // An EMsgType other than Info, Warning or Error keeps these defaults, so the box shows
            // an empty title with the Asterisk icon.
            string title = "";
            MessageBoxIcon icon = MessageBoxIcon.Asterisk;
            switch (type)
            {
                case EMsgType.Info:
                    icon = MessageBoxIcon.Asterisk;
                    title = ResMng.Resource.GetString("MSG_Title_Info");
                    break;
                case EMsgType.Warning:
                    icon = MessageBoxIcon.Warning;
                    title = ResMng.Resource.GetString("MSG_Title_Warning");
                    break;
                case EMsgType.Error:
                    icon = MessageBoxIcon.Error;
                    title = ResMng.Resource.GetString("MSG_Title_Error");
                    break;
            }

            DialogResult result;
            // When a form is open, the first entry in OpenForms becomes the owner, which ties the
            // box to the application's window. With no form open, the box is shown without an
            // owner.
            if (System.Windows.Forms.Application.OpenForms.Count >= 1)
            {
                result = MessageBox.Show(System.Windows.Forms.Application.OpenForms[0], msg, title,
                                         MessageBoxButtons.OK, icon);
            }
            else
            {
                result = MessageBox.Show(msg, title,
                                         MessageBoxButtons.OK, icon);
            }
            return result;
        }
    }
    #endregion
}
