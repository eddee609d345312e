/*
 * Builds a new generated SOAP client on each call, configured from the endpoint named
 * MimeServiceSoap in the application configuration.
 */
using System.Runtime.Serialization.Json;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using System.Xml.Serialization;
using System.CodeDom.Compiler;
using System.ServiceModel.Description;


namespace CalraLix
{
    public static class MimeClientFactory
    {
        public static Tornedex.MimeServiceSoapClient Create()
        {
            return new Tornedex.MimeServiceSoapClient("MimeServiceSoap");
        }
    }
}
