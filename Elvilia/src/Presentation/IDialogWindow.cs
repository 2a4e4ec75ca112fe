/*
 * Declares one member, ShowDialog, which returns a Windows Forms DialogResult.
 */
using System.Windows.Forms;

namespace Elvilia.Presentation
{
  public interface IDialogWindow
  {
    DialogResult ShowDialog();
  }
}
