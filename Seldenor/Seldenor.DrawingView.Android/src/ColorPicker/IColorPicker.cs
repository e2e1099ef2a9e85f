/*
 * Asynchronous color choice from a default; the Android implementation returns null on dismissal.
 */
using System.Threading.Tasks;
using Android.Graphics;

namespace Seldenor.DrawingView.Android.ColorPicker
{
    public interface IColorPicker
    {
        Task<Color?> PickColorAsync(Color defaultColor);
    }
}
