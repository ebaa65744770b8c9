namespace DebenuPDFLibraryDLL0915
{
    partial class DLL
    {
        /// <summary>
        /// Adds the given instance ID to shutDownList, without validating it first.
        /// </summary>
        public void RegisterForShutdown(int instanceID)
        {
            this.shutDownList.Add(instanceID);

        }
    }
}
