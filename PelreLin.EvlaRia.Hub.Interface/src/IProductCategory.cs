/*
 * Groups products under a category Guid; the list property is get-only, so the list itself cannot
 * be replaced.
 */
using System;
using System.Collections.Generic;

namespace PelreLin.EvlaRia.Hub.Interface
{
    public interface IProductCategory
    {
        Guid CategoryId { get; set; }

        IList<IProduct> Products { get; }
    }
}
