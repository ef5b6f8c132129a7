using System;

namespace PRITAVIO
{
    /// <summary>
    /// A layer's saved description could not be read. The message is the layer's caption, so a
    /// project can list the layers it left out.
    /// </summary>
    public class LayerLoadException : Exception
    {
        public LayerLoadException(string caption) : base(caption)
        {
        }
    }
}
