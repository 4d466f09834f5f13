// Stand-in for the LanroLia platform framework: maps DTOs and models of a component through AutoMapper.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using AutoMapper.Internal;

namespace LanroLia.Common.Data.Model.Mapper
{
    /// <summary>
    /// Maps objects between DTOs and models.
    /// </summary>
    public interface IModelsMapper
    {
        T Map<T>(object source);

        IEnumerable<T> MapItems<T>(IEnumerable items);

        /// <summary>
        /// Maps <paramref name="source"/> to the destination of its type's map; the source itself when it has none.
        /// </summary>
        object MapToModel(object source);
    }

    /// <summary>
    /// Models mapper of a component, built from its AutoMapper profiles.
    /// </summary>
    public class ComponentsModelMapper : IModelsMapper
    {
        private IMapper _mapper;

        public ComponentsModelMapper BindAutoMappers(MapperConfiguration configuration)
        {
            _mapper = configuration.CreateMapper();
            return this;
        }

        /// <summary>
        /// Binds the platform's own model mappers; the platform has none besides the AutoMapper profiles.
        /// </summary>
        public ComponentsModelMapper BindAllModelMappers()
        {
            return this;
        }

        public T Map<T>(object source)
        {
            return _mapper.Map<T>(source);
        }

        public IEnumerable<T> MapItems<T>(IEnumerable items)
        {
            return items.Cast<object>().Select(Map<T>).ToList();
        }

        public object MapToModel(object source)
        {
            var map = source == null ? null : _mapper.ConfigurationProvider.Internal().GetAllTypeMaps().FirstOrDefault(m => m.SourceType == source.GetType());
            return map == null ? source : _mapper.Map(source, map.SourceType, map.DestinationType);
        }
    }
}
