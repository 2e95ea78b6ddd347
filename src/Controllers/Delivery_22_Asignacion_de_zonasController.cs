/*
 * Saves a list of delivery zones for a token by calling Delivery_22_Asignacion_de_zonas once per
 * zone, sending each zone's points as JSON text. One SqlCommand with four parameters is reused,
 * and only the parameter values change from zone to zone. The connection is opened before each
 * call and closed after it. The response status comes from the procedure's rows; once a row
 * reports an Activo other than 1, bandera stops any further rows from being read, but later zones
 * are still sent. The result is a ResponseMenu whose data is an empty JArray.
 */
using APIDelivery.Models;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Net.Http;
using System.Web.Http;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;


namespace APIDelivery.Controllers
{
    public class Delivery_22_Asignacion_de_zonasController : ApiController
    {
        public String connectionstringprd = System.Configuration.ConfigurationManager.ConnectionStrings["Connection"].ConnectionString;

        public SqlConnection cnn;
        public void OpenCon()
        {
            cnn = new SqlConnection(connectionstringprd);
            cnn.Open();
        }
        public void CloseCon()
        {
            if (cnn != null)
                cnn.Close();
        }
        private string CadenaConnectionBD()
        {
            string CadenaConn = ConfigurationManager.ConnectionStrings["Connection"].ConnectionString;
            return CadenaConn;
        }
        [HttpPost]
        [Route("api/[Delivery_22_Asignacion_de_zonasController]/Find")]
        public System.Web.Http.Results.JsonResult<ResponseMenu> Set_Zonas([FromBody] Requestzonas request)
        {
            SqlConnection cnn = new SqlConnection(CadenaConnectionBD());
            SqlCommand cmd = new SqlCommand();
            // ResponseMenu is used here instead of Response, and its data is filled with a JArray.
            ResponseMenu Respuesta = new ResponseMenu();
            string coordenadas = "";
            // Becomes 1 after the first row with Activo other than 1; it is never reset, so that
            // status stays in the response for all later zones.
            int bandera = 0;
            try
            {
                cmd.CommandText = "Delivery_22_Asignacion_de_zonas";
                cmd.Connection = cnn;
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.CommandTimeout = 600;
                // Parameters are declared once without values; the loop assigns their values
                // before each execution.
                cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@TKN", System.Data.SqlDbType.NVarChar));
                cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@ZNAS", System.Data.SqlDbType.Text));
                cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@ID", System.Data.SqlDbType.Int));
                cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@NME", System.Data.SqlDbType.NVarChar));

                // A null zonas list throws and is reported through the catch block. An empty list
                // makes no calls and returns Respuesta with its default status.
                foreach (Zonas zona in request.zonas)
                {
                    // Opened at the start of each iteration and closed at its end, because Open on
                    // an already open connection throws InvalidOperationException.
                    cnn.Open();
                    // Example: puntos holding one point with Latitud "19.4" and Longitud "-99.1"
                    // is sent as [{"Latitud":"19.4","Longitud":"-99.1"}]. A null puntos list is
                    // sent as the text null.
                    coordenadas = JsonConvert.SerializeObject(zona.puntos);
                    cmd.Parameters["@TKN"].Value = request.token;
                    cmd.Parameters["@ZNAS"].Value = coordenadas;
                    cmd.Parameters["@ID"].Value = zona.coloniaid;
                    cmd.Parameters["@NME"].Value = zona.nombre;

                    using (SqlDataReader dr = cmd.ExecuteReader())
                    {
                        while (bandera == 0 && dr.Read())
                        {
                            Respuesta.ResponseCode = Convert.ToString(dr["ResponseCode"]);
                            Respuesta.Message = Convert.ToString(dr["Message"]);
                            Respuesta.Activo = Convert.ToInt32(dr["Activo"]);
                            // Activo 1 keeps bandera at 0 so that reading continues; any other
                            // value sets bandera to 1 and keeps that row's status.
                            bandera = Respuesta.Activo == 1 ? 0 : 1;
                        }
                        cnn.Close();
                    }
                }
                Respuesta.data = new JArray();
                return Json(Respuesta);
            }
            catch (Exception w)
            {
                Respuesta.ResponseCode = w.HResult.ToString();
                Respuesta.Message = w.Message;
                Respuesta.Activo = 0;
                // data is set on the error path too, so clients always receive an array.
                Respuesta.data = new JArray();
                return Json(Respuesta);
            }
            finally
            {
                // Covers exceptions thrown in the middle of the loop; Close on a connection that
                // is already closed does nothing.
                cnn.Close();
            }
        }
        public class Requestzonas
        {
            public string token { get; set; }
            public List<Zonas> zonas { get; set; }
        }
        public class Zonas
        {
            public int coloniaid { get; set; }
            public string nombre { get; set; }
            public List<Puntos> puntos { get; set; }
        }
        /// <summary>
        /// Coordinates are kept as strings, so they are serialized exactly as the client sent them.
        /// </summary>
        public class Puntos
        {
            public string Latitud { get; set; }
            public string Longitud { get; set; }
        }
    }
}
