/*
 * Adds optional attributes and a Base64 child element to an XElement, skipping null,
 * default-valued or empty inputs.
 */
using System;
using System.Xml.Linq;

namespace sollevik
{
    public static class XmlExtensions
    {
        public static void AddAttributeIfNotNull<T>(this XElement element, string attributeName, T attributeValue)
        {
            // For a value-type T the boxed value is never null, except an empty Nullable, which
            // boxes to null and is skipped.
            if (ReferenceEquals(attributeValue, null)) return;

            element.Add(new XAttribute(attributeName, attributeValue));
        }

        public static void AddAttributeIfNotNullOrDefault<T>(this XElement element, string attributeName, T attributeValue)
        {
            if (ReferenceEquals(attributeValue, null)) return;
            // Also skips values equal to default(T), so 0 or false adds nothing.
            if (Equals(attributeValue, default(T))) return;

            element.Add(new XAttribute(attributeName, attributeValue));
        }

        public static void AddElementIfNotNullOrEmpty(this XElement element, string attributeName, byte[] attributeValue)
        {
            if (ReferenceEquals(attributeValue, null)) return;
            if (attributeValue.Length == 0) return; // Covers the empty array case.

            element.Add(new XElement(attributeName, Convert.ToBase64String(attributeValue)));
        }
    }
}
