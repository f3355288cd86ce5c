/*
 * Delegate types for events asking a handler to supply a signature or a placement.
 */
namespace LibESign
{
    public delegate void RequestSignatureEventHandler(object sender, RequestSignatureEventArgs e);
    public delegate void RequestSignaturePlacementEventHandler(object sender, RequestSignaturePlacementEventArgs e);
}
