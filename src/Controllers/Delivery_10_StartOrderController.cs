/*
 * Starts a delivery order by passing the request's header fields and its three detail lists to the
 * Delivery_10_StartOrder stored procedure, then returns the procedure's status row as JSON. Web
 * API binds the POST body into the nested request classes. The package, product and complement
 * lists are each serialized to a JSON string, so the procedure receives each list as one NVARCHAR
 * parameter. The action opens its own connection on each call and closes it in finally. Any
 * failure becomes a response with Activo 0 instead of an HTTP error.
 */
using APIDelivery.Models;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Security.Policy;
using System.Web;
using System.Web.Http;
using System.Web.Http.Results;

namespace APIDelivery.Controllers
{
    public class Delivery_10_StartOrderController : ApiController
    {
        /// <summary>
        /// Connection slot that OpenCon fills and CloseCon releases; the Start action does not use
        /// it and builds its own connection instead.
        /// </summary>
        public SqlConnection cnn;

        /// <summary>
        /// Read when the controller is constructed; if the config has no entry named Connection,
        /// the indexer yields null and construction fails with NullReferenceException before any
        /// action runs.
        /// </summary>
        public string connectionstringprd = System.Configuration.ConfigurationManager.ConnectionStrings["Connection"].ConnectionString;

        public void OpenCon()
        {
            cnn = new SqlConnection(connectionstringprd);
            cnn.Open();
        }

        public void CloseCon()
        {
            // Guard so that calling CloseCon before OpenCon does nothing instead of throwing.
            if (cnn != null)
                cnn.Close();
        }


        //method Cadena de Conexion
        private string CadenaConnectionBD()
        {
            string cn = System.Configuration.ConfigurationManager.ConnectionStrings["Connection"].ConnectionString;
            return cn;
        }




        /// <summary>
        /// Body of the start-order POST, bound by property name; any of the three lists missing
        /// from the JSON stays null.
        /// </summary>
        public class Request10
        {
            public int id_order { get; set; }
            public string Token { get; set; }
            public string direccion_entrega { get; set; }
            /// <summary>
            /// Coordinates are single precision here and are widened to SQL float when they are
            /// passed to the procedure.
            /// </summary>
            public float latitud { get; set; }
            public float longitud { get; set; }
            public string sucursal { get; set; }

            //Se agregan valores de inserción a tablas de detalle en base de datos
            public List<RequestOrdenesDetailsPaq> paquetes { get; set; }
            public List<RequestOrdenesDetailsProd> productos { get; set; }
            public List<RequestOrdenesDetailsComp> complementos { get; set; }
        }


        public class RequestOrdenesDetailsComp
        { 
            public string sku_complemento { get; set; }
            public int cantidad { get; set; }
            public bool status { get; set; }

        }



        public class RequestOrdenesDetailsProd
        {
            public string sku_producto { get; set; }
            public int cantidad { get; set; }
            public bool status { get; set; }

        }


        public class RequestOrdenesDetailsPaq
        { 
            public int id_paquetes { get; set; }
            public int cantidad { get; set; }
            public bool status { get; set; }

        }


        [HttpPost, Route("api/[Delivery_10_StartOrderController]/Find")]
        public JsonResult<ResponseSOrden> Start([FromBody] Request10 request)
        {


            SqlConnection connection = new SqlConnection(CadenaConnectionBD());



            //Declaramos el SqlCommand
            SqlCommand command = new SqlCommand();

            //declaramos  el objeto de respose
            ResponseSOrden response = new ResponseSOrden();


            try
            {


                connection.Open();
                command.CommandText = "Delivery_10_StartOrder";
                command.Connection = connection;
                command.CommandType = CommandType.StoredProcedure;
                command.CommandTimeout = 600;


                // Parameter names must match the procedure's declared parameters; each VarChar
                // parameter takes its size from the string assigned to it.
                command.Parameters.Add(new SqlParameter("@id_order", SqlDbType.Int)).Value = request.id_order;
                command.Parameters.Add(new SqlParameter("@Token", SqlDbType.VarChar)).Value = request.Token;
                command.Parameters.Add(new SqlParameter("@direccion_entrega", SqlDbType.VarChar)).Value = request.direccion_entrega;
                command.Parameters.Add(new SqlParameter("@Latitud", SqlDbType.Float)).Value = request.latitud;
                command.Parameters.Add(new SqlParameter("@Longitud", SqlDbType.Float)).Value = request.longitud;
                command.Parameters.Add(new SqlParameter("@sucursal", SqlDbType.VarChar)).Value = request.sucursal;


                //Agregamos otros campos para DETALLES DE ORDENES
                var paq = Newtonsoft.Json.JsonConvert.SerializeObject(request.paquetes);
                // Each list is sent as one JSON text; for example, paquetes holding one package
                // with id_paquetes 3, cantidad 2 and status true becomes
                // [{"id_paquetes":3,"cantidad":2,"status":true}], and a missing list becomes the
                // text null.
                command.Parameters.Add(new SqlParameter("@JSONPAQUETE", SqlDbType.NVarChar)).Value = paq;


                var prod = Newtonsoft.Json.JsonConvert.SerializeObject(request.productos);
                command.Parameters.Add(new SqlParameter("@JSONPRODUCTOS", SqlDbType.NVarChar)).Value = prod;


                var comp = Newtonsoft.Json.JsonConvert.SerializeObject(request.complementos);
                command.Parameters.Add(new SqlParameter("@JSONCOMPLEMENTO", SqlDbType.NVarChar)).Value = comp;




                // The procedure must return rows with ResponseCode, Message and Activo columns,
                // plus id_Order when Activo is 1; a missing column throws and ends up in the
                // catch.
                SqlDataReader reader = command.ExecuteReader();

                // Each row overwrites the response, so with several rows the last one decides the
                // reply; with no rows the response goes back as constructed.
                while (reader.Read())
                {
                    response.ResponseCode = Convert.ToString(reader["ResponseCode"]);
                    response.Message = Convert.ToString(reader["Message"]);
                    response.Activo = Convert.ToInt32(reader["Activo"]);

                    // id_Order is read only for an active result, so a row with Activo other than
                    // 1 is never asked for that column.
                    if (response.Activo == 1)
                    {
                        response.id_order = Convert.ToInt32(reader["id_Order"]);
                    }
                }

                return Json(response);

            }
            catch (Exception e)
            {

                // Every caught exception passes this test because all derive from Exception, so
                // any failure returns its HResult as text, its message, Activo 0 and id_order 0.
                if (e is SqlException || e is NullReferenceException || e is Exception)
                {
                    response.ResponseCode = Convert.ToString(e.HResult);
                    response.Message = e.Message;
                    response.Activo = 0;
                    response.id_order = 0;
                }

                return Json(response);


            }
            finally
            {

                //nos aseguramos que cerramos la conexión
                connection.Close();
            }



        }





    }
}
