using System;

namespace eSign.Components
{
    public delegate void SignatureDragEventHandler(object sender, SignatureDragEventArgs e);

    /// <summary>
    /// How far the signature box was dragged, in screen units.
    /// </summary>
    public class SignatureDragEventArgs : EventArgs
    {
        public SignatureDragEventArgs(float dx, float dy)
        {
            Dx = dx;
            Dy = dy;
        }

        public float Dx { get; }

        public float Dy { get; }
    }
}
