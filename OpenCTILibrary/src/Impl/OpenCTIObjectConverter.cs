/*
 * Converts the OpenCTI data classes to and from the dictionaries that JavaScriptSerializer works
 * with. The serializer calls Serialize for instances of the listed types, which exposes every
 * public property by name. It calls Deserialize to rebuild them from parsed dictionaries, field by
 * field for each type. Nested values go back through serializer.ConvertToType, which re-enters
 * this converter for listed types, so an OpenCTIObject payload is rebuilt top-down through head,
 * actions, calls and numbers.
 */
using System;
using System.Reflection;
using System.Web.Script.Serialization;
using System.Collections.Generic;

using OpenCTILibrary.Domain.Entities;
using OpenCTILibrary.Domain.Aggregates;

namespace OpenCTILibrary.Impl
{
    public class OpenCTIObjectConverter : JavaScriptConverter
    {
        /// <summary>
        /// The serializer consults this list to decide which types this converter handles; each
        /// read returns a new list.
        /// </summary>
        public override IEnumerable<Type> SupportedTypes
        {
            get { return new List<Type>(new Type[] { typeof(OpenCTIObject),
                                                     typeof(OpenCTIObject_Action),
                                                     typeof(OpenCTIObject_Call),
                                                     typeof(OpenCTIObject_Head),
                                                     typeof(OpenCTIObject_Number),
                                                     typeof(OpenCTISetting),
                                                     typeof(OpenCTISettings)}); }
        }

        public override IDictionary<string, object> Serialize(object obj, JavaScriptSerializer serializer)
        {
            var result = new Dictionary<string, object>();
            
            // Property values are added unconverted; the serializer then serializes each value in
            // turn, reaching this converter again for listed nested types.
            foreach (PropertyInfo prop in obj.GetType().GetProperties())
            {
                result.Add(prop.Name, prop.GetValue(obj, null));
            }
            
            return result;
        }

        public override object Deserialize(IDictionary<string, object> dictionary, Type type, JavaScriptSerializer serializer)
        {
            object result = null;
            
            // A null dictionary, or a type with no branch below, such as OpenCTISettings, produces
            // null.
            if (dictionary != null)
            {
                if (type == typeof(OpenCTIObject))
                {
                    OpenCTIObject octiObj = new OpenCTIObject();

                    // Every key here and below is read with the indexer, so a payload that lacks
                    // one of them fails instead of falling back to a default.
                    octiObj.Head  = serializer.ConvertToType<OpenCTIObject_Head>(dictionary["Head"]);
                    
                    octiObj.Actions = new OpenCTIObject_Actions();
                    // The Actions entry is read as an ArrayList, and each element becomes an
                    // action through the OpenCTIObject_Action branch.
                    foreach (object act in dictionary["Actions"] as System.Collections.ArrayList)
                    {
                        octiObj.Actions.Add(serializer.ConvertToType<OpenCTIObject_Action>(act));
                    }

                    result = octiObj;
                }
                else if (type == typeof(OpenCTIObject_Head))
                {
                    // LastUpdate is not read and stays at default(DateTime), while OCTISettings,
                    // CDCStatus and the strings come from the payload.
                    result = new OpenCTIObject_Head
                    {
                        Username = serializer.ConvertToType<string>(dictionary["Username"]),
                        Version  = serializer.ConvertToType<string>(dictionary["Version"]),

                        CDCStatus  = serializer.ConvertToType<int>(dictionary["CDCStatus"]),
                        StatusText = serializer.ConvertToType<string>(dictionary["StatusText"]),
                        OCTISettings = serializer.ConvertToType<Dictionary<string, string>>(dictionary["OCTISettings"])
                    };
                }
                else if (type == typeof(OpenCTIObject_Action))
                {
                    // Perform, Call and Params replace the defaults set by the constructor, and
                    // Call goes through the OpenCTIObject_Call branch.
                    result = new OpenCTIObject_Action
                    {
                        Perform = serializer.ConvertToType<int>(dictionary["Perform"]),
                        Call = serializer.ConvertToType<OpenCTIObject_Call>(dictionary["Call"]),
                        Params =  serializer.ConvertToType<Dictionary<string,string>>(dictionary["Params"])
                    };
                }
                else if (type == typeof(OpenCTIObject_Call))
                {
                    // Historicised is not read, so it keeps the constructor's false; both numbers
                    // go through the OpenCTIObject_Number branch.
                    result = new OpenCTIObject_Call
                    {
                        CallDirection = serializer.ConvertToType<int>(dictionary["CallDirection"]),
                        CallerNumber  = serializer.ConvertToType<OpenCTIObject_Number>(dictionary["CallerNumber"]),
                        CallId = serializer.ConvertToType<string>(dictionary["CallId"]),
                        DialedNumber = serializer.ConvertToType<OpenCTIObject_Number>(dictionary["DialedNumber"]),

                        WhoId   = serializer.ConvertToType<string>(dictionary["WhoId"]),
                        WhoName = serializer.ConvertToType<string>(dictionary["WhoName"]),
                        WhoType = serializer.ConvertToType<string>(dictionary["WhoType"]),

                        WhatId   = serializer.ConvertToType<string>(dictionary["WhatId"]),
                        WhatName = serializer.ConvertToType<string>(dictionary["WhatName"]),
                        WhatType = serializer.ConvertToType<string>(dictionary["WhatType"]),

                        IsOnTransfer = serializer.ConvertToType<bool>(dictionary["IsOnTransfer"]),
                        IsOnOneStepTransfer = serializer.ConvertToType<bool>(dictionary["IsOnOneStepTransfer"]),
                        TransferedTo = serializer.ConvertToType<string>(dictionary["TransferedTo"]),
                        DialedSFNumber = serializer.ConvertToType<string>(dictionary["DialedSFNumber"]),
                        Params = serializer.ConvertToType<Dictionary<string, string>>(dictionary["Params"])
                    };
                }
                else if (type == typeof(OpenCTIObject_Number))
                {
                    // The country, area and local parts are taken as sent, and Number is not
                    // derived from them.
                    result = new OpenCTIObject_Number
                    {
                        AreaCode    = serializer.ConvertToType<string>(dictionary["AreaCode"]),
                        CountryCode = serializer.ConvertToType<string>(dictionary["CountryCode"]),
                        LocalNumber = serializer.ConvertToType<string>(dictionary["LocalNumber"]),
                        Number      = serializer.ConvertToType<string>(dictionary["Number"]),
                        Params      = serializer.ConvertToType<Dictionary<string, string>>(dictionary["Params"])
                    };
                }
                else if (type == typeof(OpenCTISetting))
                {
                    // Key and Value are copied as strings, and the OpenCTISettings indexer later
                    // matches on this Key.
                    result = new OpenCTISetting
                    {
                        Key =  serializer.ConvertToType<string>(dictionary["Key"]),
                        Value = serializer.ConvertToType<string>(dictionary["Value"])
                    };
                }
            }
            return result;
        }

    }
}
