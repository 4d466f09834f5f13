// Stand-in for the LanroLia platform framework: DTO wrappers of a list and of a single value.
using System;
using System.Collections.Generic;
using LanroLia.DTO;

namespace LanroLia.Common.DTO
{
    [Serializable]
    public class DtoList<T> : DtoBase where T : DtoBase
    {
        public List<T> Items { get; set; }
    }

    [Serializable]
    public class DtoValue<T> : DtoBase
    {
        public T Value { get; set; }
    }
}
