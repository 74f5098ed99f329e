/*
 * Wraps a ProductVariant, builds it up through add and setup calls, then validates it and
 * serializes it. The wrapper itself is what gets serialized, so the JSON root is an object with a
 * single "ProductVariant" key. The calls may come in any order. getJson only succeeds after
 * setupCategories has run exactly once and at least one display name and one description have been
 * added.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using DranoDor.IoT.Models.Exceptions;

namespace DranoDor.IoT.Models.ProductVariants
{
    public class ProductVariantContainer
    {
        public ProductVariantContainer(string name, string partNumber, bool isCommunicationEndPoint)
        {
            ProductVariant = new ProductVariant(name, partNumber, isCommunicationEndPoint);
        }

        [JsonProperty("ProductVariant")]
        public ProductVariant ProductVariant { get; set; }

        /// <summary>
        /// Appends levels 1, 2 and 3 in that order. Calling it twice leaves six categories, and
        /// getJson then throws.
        /// </summary>
        public void setupCategories(String level1Name, String level2Name, String level3Name, bool initDisplayName)
        {
            ProductVariant.ProductCategory.Add(new ProductCategory(1, level1Name, initDisplayName));
            ProductVariant.ProductCategory.Add(new ProductCategory(2, level2Name, initDisplayName));
            ProductVariant.ProductCategory.Add(new ProductCategory(3, level3Name, initDisplayName));
        }

        public void addSensoric(ProductVariantSensor sensor)
        {
            ProductVariant.Sensoric.Add(new ProductVariantSensoric(sensor));
        }

        public void addSensoric(ProductVariantSensorGroup sensorGroup)
        {
            ProductVariant.Sensoric.Add(new ProductVariantSensoric(sensorGroup));
        }

        public string getJson()
        {
            // The checks run in this order, so the first missing piece is the one reported.
            // Sensoric and parameters are not checked, so they may be empty or null.
            if (ProductVariant.ProductCategory.Count == 0)
            {
                throw new ProductVariantIncompleteException("There are no product categories declared. A product variant needs exactly three.");
            }
            // For example, two categories produce the message ending "got 2.".
            if (ProductVariant.ProductCategory.Count > 0 && ProductVariant.ProductCategory.Count != 3)
            {
                throw new ProductVariantIncompleteException("A product variant needs exactly three product categories. This product variant got " + ProductVariant.ProductCategory.Count + ".");
            }
            if (ProductVariant.DisplayName.Count == 0)
            {
                throw new ProductVariantIncompleteException("The product variant needs at least one display name!");
            }
            if (ProductVariant.Description.Count == 0)
            {
                throw new ProductVariantIncompleteException("The product variant needs at least one description!");
            }

            return JsonConvert.SerializeObject(this);
        }

        public void addDisplayName(String language, String value)
        {
            ProductVariant.DisplayName.Add(new ProductVariantDescription(language, value));
        }

        public void addDescription(String language, String value)
        {
            ProductVariant.Description.Add(new ProductVariantDescription(language, value));
        }

        public void addproductVariantParameter(String parameter)
        {
            // The list is created on the first call, so a variant with no parameters serializes
            // this field as null.
            if (ProductVariant.ProductVariantParameter == null)
            {
                ProductVariant.ProductVariantParameter = new List<string>();
            }
            ProductVariant.ProductVariantParameter.Add(parameter);
        }
    }
}
