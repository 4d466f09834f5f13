// Stand-in for the LanroLia platform framework: base type of the data transfer objects.
using System;

namespace LanroLia.DTO
{
    /// <summary>
    /// Base class of the objects that the platform parts hand to each other.
    /// </summary>
    [Serializable]
    public abstract class DtoBase
    {
    }
}
