/*
 * Static operations that each take a single OpenCTIObject_Call, AnswerCall and EndCall, next to a
 * log4net logger named after this class.
 */
using System.Reflection;

using OpenCTILibrary.Domain.Entities;

namespace OpenCTILibrary.Domain.Services
{
    public class OpenCTIObject_CallService
    {
        private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public static void AnswerCall(OpenCTIObject_Call call)
        {

        }

        public static void EndCall(OpenCTIObject_Call call)
        {

        }
    }
}
