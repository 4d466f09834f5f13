/*
 * AutoMapper profile that declares the conversions between plugin and platform DTOs and the
 * service's own models, each in the direction its CreateMap names. No reverse maps are declared,
 * so each pair converts only from the first type to the second. Most pairs copy members by
 * matching names, with MapMembers lambdas for the few renamed ones. Open generic maps cover
 * DtoList<> to ModelCollection<> through a private converter, and DtoValue<> to ModelValue<> by
 * member names. WebServiceConfigurator adds this profile to the MapperConfiguration bound into the
 * shared model mapper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using AutoMapper;
using LanroLia.Common.Command;
using LanroLia.Common.Data.Model;
using LanroLia.Common.Data.Model.Platform;
using LanroLia.Common.DTO;
using LanroLia.Common.DTO.Appliance;
using LanroLia.DTO;
using LanroLia.Platform.Plugin.PerformanceDataProvider.DTO;
using LanroLia.Platform.InterfaceProvider.PerformanceDataService.Models;
using LanroLia.Platform.InterfaceProvider.PerformanceDataService.Utils;
using LanroLia.PerformanceManagement.DTO;
using LanroLia.Utils.Extensions;
using ModelBase = LanroLia.Common.Data.Model.ModelBase;

namespace LanroLia.Platform.InterfaceProvider.PerformanceDataService.Mappers
{
    public sealed class AutoMapperProfile : Profile
    {
        #region Internal Members

        /// <summary>
        /// Converts a DtoList into a ModelCollection. When a subclass of
        /// ModelCollection&lt;TDestination&gt; exists in TDestination's assembly, it builds that
        /// subclass, so callers receive the derived collection type.
        /// </summary>
        private sealed class DtoListToModelCollectionConverter<TSource, TDestination>
            : ITypeConverter<DtoList<TSource>, ModelCollection<TDestination>>
            where TSource : DtoBase
            where TDestination : ModelBase
        {
            public ModelCollection<TDestination> Convert( DtoList<TSource>  source,
                                                          ModelCollection<TDestination> destination,
                                                          ResolutionContext context )
            {
                // When a subclass is found, a new instance is created through its public
                // parameterless constructor and any destination passed in is discarded. When none
                // is found, a passed-in destination is kept and only filled.
                if( s_destType.Value != null )
                {
                    destination = Activator.CreateInstance( s_destType.Value ) as ModelCollection<TDestination>;
                }

                if( destination == null )
                {
                    destination = new ModelCollection<TDestination>();
                }

                // Each item goes through the element map from TSource to TDestination, which must
                // be declared separately. The new list replaces any members the collection already
                // had.
                destination.Members = context.Mapper.Map<List<TDestination>>( source.Items );

                return destination;
            }

            public static List<Type> FindAllDerivedTypes<T>(Assembly assembly)
            {
                var baseType = typeof(T);
                // GetTypes lists every type in the assembly; the IsAssignableFrom filter keeps
                // subclasses of T at any depth and drops T itself.
                return assembly
                        .GetTypes()
                        .Where(t =>
                                    t != baseType &&
                                    baseType.IsAssignableFrom(t)
                                ).ToList();
            }

            /// <summary>
            /// The field is static per closed generic type, so the scan runs once for each
            /// TSource/TDestination pair, and Lazy's default mode lets only one thread run it. When
            /// several subclasses exist, only the first one GetTypes returns is used.
            /// </summary>
            private static readonly Lazy<Type> s_destType = new Lazy<Type>(() =>
                                                                            {
                                                        var result = FindAllDerivedTypes<ModelCollection<TDestination>>( typeof(TDestination).Assembly );
                                                        if( result.Count > 0 )
                                                        {
                                                            return result[ 0 ];
                                                        }

                                                        return null;
                                                    } );
        }

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="AutoMapperProfile"/> class.
        /// </summary>
        public AutoMapperProfile()
        {
            // NOTE: add all mapping pairs here by order

            CreateMap< DtoTask, TaskModel >()
                   .IgnoreMember<DtoTask, TaskModel, TaskResultModel>( m => m.Result );

            // DTO and Model
            CreateMap<DtoServiceHostSettings, ServiceHostSettings>();
            
            CreateMap<LogSettings, DtoLogSettings>();
            CreateMap<CollectLogsSettings, DtoSaveZipLogsSettings>();
            
            // Open generic map: AutoMapper closes the converter type with the element types of
            // each DtoList and ModelCollection pair at mapping time.
            CreateMap(typeof(DtoList<>), typeof(ModelCollection<>)).ConvertUsing(typeof(DtoListToModelCollectionConverter<,>));

            CreateMap<PerformanceDataQuerySpec, DtoPerformanceDataQuery>();
            CreateMap<DtoNodePerformance, HostPerformance>()
                .MapMembers<DtoNodePerformance, HostPerformance>( 
                        ( dest, src ) =>
                        {
                            dest.HostGroupName = src.NodeName;
                        } );

            CreateMap<DtoPerformanceTimeRange, PerformanceTimeRange>();
            CreateMap<DtoPerformanceDataColumnInfo, PerformanceDataColumn>()
                .MapMembers<DtoPerformanceDataColumnInfo, PerformanceDataColumn>(
                    ( dest, src ) =>
                    {
                        dest.HostName = src.Node;
                    } );
            CreateMap<DtoPerformanceRecord, PerformanceRecord>();
            CreateMap<DtoPerformanceValuesRange, PerformanceValuesRange>();

            CreateMap(typeof(DtoValue<>), typeof(ModelValue<>));

            CreateMap<DtoSaveZipLogs, CollectLogsResult>();

            CreateMap<TaskModel, AsyncResult>()
                .MapMembers<TaskModel, AsyncResult>(
                    ( dest, src ) =>
                    {
                        dest.TaskId = src.Id;
                    } );
            
            CreateMap<RegisterHostSpec, DtoRegisterHostSettings>();

        }
    }
}
