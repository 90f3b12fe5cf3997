/*
 * Turns request options into a URL query string by reflection. Every public instance property with
 * a non-empty value becomes name=value, using the RequestOption attribute's name when present, so
 * AccessToken is sent as UserId.
 */
using System;
using System.Reflection;
using System.Text;
using System.Web;

namespace PelreLin.EvlaRia.Web
{
    public class RequestOptionAttribute : Attribute
    {
        public RequestOptionAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; set; }
    }

    public class RequestOptions
    {
        [RequestOption("UserId")]
        public string AccessToken { get; set; }

        [RequestOption("Region")]
        public string Region { get; set; }

        public string GetUrlQueryString()
        {
            var queryString = new StringBuilder();
            var type = GetType();
            foreach (var property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                var requestOptionAttribute = property.GetCustomAttribute<RequestOptionAttribute>();

                var value = property.GetValue(this)?.ToString();
                if (string.IsNullOrEmpty(value)) continue;

                // Values are URL-encoded; names are not.
                value = HttpUtility.UrlEncode(value);

                if (requestOptionAttribute != null)
                {
                    queryString.Append($"{requestOptionAttribute.Name}={value}&");
                }
                else
                {
                    queryString.Append($"{property.Name}={value}&");
                }
            }

            // Trim removes the trailing separator. With no values set the result is empty, which
            // callers treat as no query. Example: AccessToken "x" and Region "eu" give UserId=x
            // and Region=eu joined by &.
            return queryString.ToString().Trim('&');
        }
    }
}
