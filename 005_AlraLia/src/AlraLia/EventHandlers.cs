/*
 * Declares an assembly-internal handler delegate taking a sender and FileConvertEventArg.
 */
namespace AlraLia
{
    internal delegate void FileConvertEventHanler(object sender, FileConvertEventArg e);
}
