/*
 * Pairs a user id with a one-byte MailConsent value.
 */
using System;

namespace DranoVel.Web.Common
{
    public class MailConsentUser
    {
        public Guid UserId { get; set; }

        public byte MailConsent { get; set; }
    }
}
