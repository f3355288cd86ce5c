/*
 * Base for commands that carry a typed options object; ICmdEntry.Run forwards to the subclass's
 * Run.
 */
namespace eSign.Core
{
    abstract class CmdEntry<TOptions> : ICmdEntry where TOptions : class
    {
        public CmdEntry(TOptions options)
        {
            Options = options;
        }
        public TOptions Options { get; private set; }
        public abstract int Run();
        int ICmdEntry.Run() { return Run(); }
    }
}
