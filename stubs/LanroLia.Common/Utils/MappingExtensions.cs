// Stand-in for the LanroLia platform framework: AutoMapper helpers of the mapper profiles.
using System;
using System.Linq.Expressions;
using AutoMapper;

namespace LanroLia.Utils.Extensions
{
    public static class MappingExtensions
    {
        /// <summary>
        /// Leaves a destination member unmapped.
        /// </summary>
        public static IMappingExpression<TSource, TDestination> IgnoreMember<TSource, TDestination, TMember>(
            this IMappingExpression<TSource, TDestination> map, Expression<Func<TDestination, TMember>> member)
        {
            return map.ForMember(member, o => o.Ignore());
        }

        /// <summary>
        /// Sets destination members from the source after the map by name.
        /// </summary>
        public static IMappingExpression<TSource, TDestination> MapMembers<TSource, TDestination>(
            this IMappingExpression<TSource, TDestination> map, Action<TDestination, TSource> mapMembers)
        {
            return map.AfterMap((source, destination) => mapMembers(destination, source));
        }
    }
}
