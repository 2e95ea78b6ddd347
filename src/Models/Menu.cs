/*
 * Describes one object entry by code and name, with its access_flag held as an integer.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using System.Web.Util;

namespace APIDelivery.Models
{
    public class Menu
    {
        public string cve_object { get; set; }
        public string obj_name { get; set; }
        public int access_flag { get; set; }
    }
}
