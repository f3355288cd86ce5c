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
}
