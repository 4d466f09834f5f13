using AutoMapper;

namespace LanroLia.Platform.Plugin.PerformanceDataProvider.Mappers
{
    /// <summary>
    /// The plug-in's model maps: none, the plug-in answers its DTOs as they are.
    /// </summary>
    public class AutoMapperProfile : Profile
    {
    }
}
