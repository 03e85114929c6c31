/*
 * Lists the two orientations a smooth progress bar can take.
 */
using System.Windows.Forms;

namespace Privalix.Forms
{
	#region "Enums" (SmoothProgressBarType)
	public enum SmoothProgressBarType
	{
		Horizontal,
		Vertical
	}
	#endregion
}
