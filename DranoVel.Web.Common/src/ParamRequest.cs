/*
 * Pairs an app id with a parameter Guid.
 */
using System;

namespace DranoVel.Web.Common
{
    public class ParamRequest
    {
        public short AppId { get; set; }
        public Guid ParamId { get; set; }
    }
}
