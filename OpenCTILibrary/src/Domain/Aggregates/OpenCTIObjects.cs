/*
 * A plain list of OpenCTIObject instances that adds only a class-level log4net logger to List.
 */
using System.Collections.Generic;
using System.Reflection;

using OpenCTILibrary.Domain.Entities;

namespace OpenCTILibrary.Domain.Aggregates
{
    public class OpenCTIObjects : List<OpenCTIObject>
    {
        private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    }
}
