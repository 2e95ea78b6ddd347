/*
 * DataContract type whose three members serialize under their own names: a Location string, a
 * float Degree and a Datetime; only members marked DataMember are serialized.
 */
using System;
using System.Runtime.Serialization;
using System.Web;

namespace APIDelivery.Models
{
    [DataContract]
    public class Users
    {
        [DataMember(Name = "Location")]
        public string Location { get; set; }

        [DataMember(Name = "Degree")]
        public float Degree { get; set; }

        [DataMember(Name = "Datetime")]
        public DateTime Datetime { get; set; }
    }
}
