/*
 * Groups products under one category Guid. Products starts as an empty list that callers fill, and
 * ApplicationCategory reads it to build its items.
 */
using System;
using System.Collections.Generic;

using PelreLin.EvlaRia.Hub.Interface;

namespace PelreLin.EvlaRia.Hub
{
    public class ProductCategory : IProductCategory
    {
        public ProductCategory(Guid categoryId)
        {
            this.CategoryId = categoryId;
            this.Products = new List<IProduct>();
        }

        public Guid CategoryId { get; set; }
        public IList<IProduct> Products { get; private set; }
    }
}
