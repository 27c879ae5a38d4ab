// Stand-in for the Integration Services runtime (Microsoft.SqlServer.ManagedDTS), the host program
// that loads custom tasks. No registry serves it, so this holds only what WebScraperTask uses.
using System;

namespace Microsoft.SqlServer.Dts.Runtime
{
    public enum DTSExecResult
    {
        Success,
        Failure
    }

    public enum DTSProductLevel
    {
        None
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DtsTaskAttribute : Attribute
    {
        public string DisplayName { get; set; }
        public string IconResource { get; set; }
        public string UITypeName { get; set; }
        public string TaskType { get; set; }
        public string TaskContact { get; set; }
        public DTSProductLevel RequiredProductLevel { get; set; }
    }

    public class Connections
    {
    }

    public class VariableDispenser
    {
    }

    public interface IDTSLogging
    {
    }

    public interface IDTSComponentEvents
    {
        void FireError(int errorCode, string subComponent, string description, string helpFile, int helpContext);
        void FireInformation(int informationCode, string subComponent, string description, string helpFile, int helpContext, ref bool fireAgain);
    }

    /// <summary>
    /// The host sets a task's properties, calls Validate, and calls Execute when Validate succeeds.
    /// </summary>
    public abstract class Task
    {
        public virtual DTSExecResult Validate(Connections connections, VariableDispenser variableDispenser, IDTSComponentEvents componentEvents, IDTSLogging log)
        {
            return DTSExecResult.Success;
        }

        public virtual DTSExecResult Execute(Connections connections, VariableDispenser variableDispenser, IDTSComponentEvents componentEvents, IDTSLogging log, object transaction)
        {
            return DTSExecResult.Success;
        }
    }
}
