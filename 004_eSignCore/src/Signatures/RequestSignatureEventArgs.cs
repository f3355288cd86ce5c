using System;

namespace eSign.Core.Signatures
{
    /// <summary>
    /// Delegate for generating a request signature event
    /// </summary>
    public delegate void RequestSignatureEventHandler(object sender, RequestSignatureEventArgs e);

    /// <summary>
    /// Delegate for generating a request signature placement event
    /// </summary>
    public delegate void RequestSignaturePlacementEventHandler(object sender, RequestSignaturePlacementEventArgs e);

    /// <summary>
    /// Asks for the appearance to sign with; Cancel stops the signing.
    /// </summary>
    public class RequestSignatureEventArgs : System.ComponentModel.CancelEventArgs
    {
        public Signature Signature { get; set; }
    }

    /// <summary>
    /// Asks where to place the signature; a null placement signs invisibly.
    /// </summary>
    public class RequestSignaturePlacementEventArgs : EventArgs
    {
        public SignaturePlacement Placement { get; set; }
    }
}
