// Stand-in for Microsoft XNA Framework 3.1: storage (Microsoft.Xna.Framework.Storage).
using System;

namespace Microsoft.Xna.Framework.Storage
{
    public class StorageContainer
    {
        /// <summary>The folder of the running program (for tests, the test output folder).</summary>
        public static string TitleLocation { get { return AppDomain.CurrentDomain.BaseDirectory; } }
    }

    public class StorageDevice { }
}
