/*
 * Marks a property that DataSet leaves out of table columns and generated SQL.
 */
using System;

namespace PelreLin.EvlaRia.Storage
{
    [AttributeUsage(AttributeTargets.Property)]
    internal class IgnoreAttribute : Attribute
    {
        public IgnoreAttribute()
        {
        }
    }
}
