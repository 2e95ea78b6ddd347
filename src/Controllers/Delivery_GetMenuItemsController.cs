/*
 * Lists the menu items of a company branch from the Delivery_GetMenuItems stored procedure, with
 * one MenuItems entry per row. Each entry repeats the branch details (code, name, id, coordinates,
 * opening and closing time) alongside the product details (classification, SKU, name, price, image
 * path). Unlike the other controllers, it never sets ResponseCode, Message or Activo on success,
 * only data. When no rows come back, data remains unset. Errors set the HResult, the message and
 * Activo 0, and finally closes the connection.
 */
using APIDelivery.Models;
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Net.Http;
using System.Web.Http;


namespace APIDelivery.Controllers
{
    public class Delivery_GetMenuItemsController : ApiController
    {
        private string CadenaConnectionBD()
        {
            string CadenaConn = ConfigurationManager.ConnectionStrings["Connection"].ConnectionString;
            return CadenaConn;
        }
        [HttpPost]
        [Route("api/[Delivery_GetMenuItemsController]/Find")]
        public System.Web.Http.Results.JsonResult<Response> WS_MenuItems([FromBody] RequestMI request)
        {
            SqlConnection cnn = new SqlConnection(CadenaConnectionBD());
            JsonArray arreglo = new JsonArray();
            SqlCommand cmd = new SqlCommand();
            Response Respuesta = new Response();
            MenuItems menuItem = new MenuItems();
            try
            {
                cnn.Open();
                cmd.CommandText = "Delivery_GetMenuItems";
                cmd.Connection = cnn;
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.CommandTimeout = 600;
                // An Id_empresa missing from the JSON body binds as 0 and is sent to the procedure
                // as 0.
                cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Id_empresa", System.Data.SqlDbType.Int)).Value = request.Id_empresa;
                cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Cve_sucursal", System.Data.SqlDbType.VarChar)).Value = request.Cve_sucursal;
                System.Data.SqlClient.SqlDataReader dr = cmd.ExecuteReader();
                while (dr.Read())
                {
                    // A new instance is needed for each row, because the array holds references;
                    // reusing one object would make every entry show the last row.
                    menuItem = new MenuItems();
                    menuItem.codigo_empresa = Convert.ToString(dr["Empresa"]);
                    menuItem.id_empresa = Convert.ToInt32(dr["Id_Empresa"]);
                    menuItem.codigo_sucursal = Convert.ToString(dr["Sucursal"]);
                    menuItem.nombre = Convert.ToString(dr["Sucursal_Nombre"]);
                    menuItem.Id_sucursal = Convert.ToInt32(dr["Id_Sucursal"]);
                    // Coordinates become doubles, so a NULL here throws and the request returns an
                    // error response.
                    menuItem.latitud = Convert.ToDouble(dr["sucursalLat"]);
                    menuItem.longitud = Convert.ToDouble(dr["sucursalLong"]);
                    menuItem.hora_apertura = Convert.ToString(dr["sucursalApertura"]);
                    menuItem.hora_cierre = Convert.ToString(dr["sucursalCierre"]);
                    // The column name contains an accented character, so the reader lookup must
                    // match it exactly as it appears in the result set.
                    menuItem.nombre_producto_clasificacion = Convert.ToString(dr["Clasificación"]);
                    menuItem.sku = Convert.ToString(dr["Clave"]);
                    menuItem.nombre_sku = Convert.ToString(dr["Nombre"]);
                    // The price is kept as text rather than converted to a number.
                    menuItem.precio_publico = Convert.ToString(dr["Precio"]);
                    menuItem.path_imagen = Convert.ToString(dr["Imagen"]);
                    arreglo.Add(menuItem);
                    // Reassigned on every row to the same array, so data is set once at least one
                    // row exists.
                    Respuesta.data = arreglo;
                }
                return Json(Respuesta);
            }
            catch (Exception w)
            {
                if (w is System.Data.SqlClient.SqlException || w is System.NullReferenceException || w is Exception)
                {
                    Respuesta.ResponseCode = w.HResult.ToString();
                    Respuesta.Message = w.Message;
                    Respuesta.Activo = 0;
                }
                return Json(Respuesta);
            }
            finally
            {
                cnn.Close();
            }
        }
        /// <summary>
        /// JSON request body; Id_empresa is sent as Int and Cve_sucursal as VarChar.
        /// </summary>
        public class RequestMI
        {
            public int Id_empresa { get; set; }
            public string Cve_sucursal { get; set; }
        }
    }
}
