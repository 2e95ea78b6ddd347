-- Orders: start, follow, cancel, close, rate; couriers take and free orders.

CREATE TABLE estatus_orden (
  id_status INT PRIMARY KEY,
  status_viaje VARCHAR(50) NOT NULL,
  cve_semaforo VARCHAR(20) NOT NULL,
  semaforo_descripcion VARCHAR(100) NOT NULL,
  imagen VARCHAR(300) NOT NULL,
  final TINYINT NOT NULL -- 1: the order is closed
);

INSERT INTO estatus_orden (id_status, status_viaje, cve_semaforo, semaforo_descripcion, imagen, final) VALUES
  (1, 'Asignando', 'AMARILLO', 'Buscando repartidor', 'http://delivery-images.example/imagenes/img-status/asignando.png', 0),
  (2, 'Recolecta', 'AZUL', 'El repartidor recoge el pedido', 'http://delivery-images.example/imagenes/img-status/recolecta.png', 0),
  (3, 'En cola', 'NARANJA', 'El pedido espera su salida', 'http://delivery-images.example/imagenes/img-status/en%20cola.png', 0),
  (4, 'En progreso', 'VERDE', 'El pedido va en camino', 'http://delivery-images.example/imagenes/img-status/en%20progreso.png', 0),
  (5, 'Terminado', 'GRIS', 'Pedido entregado', 'http://delivery-images.example/imagenes/img-status/terminado.png', 1),
  (6, 'No entregado', 'ROJO', 'No se pudo entregar el pedido', 'http://delivery-images.example/imagenes/img-status/no%20entregado.png', 1),
  (7, 'Cancelado', 'NEGRO', 'Orden cancelada', 'http://delivery-images.example/imagenes/img-status/cancelado.png', 1);

CREATE TABLE razones (
  id_reason INT PRIMARY KEY,
  cve_reason VARCHAR(20) NOT NULL,
  desc_reason VARCHAR(150) NOT NULL
);

INSERT INTO razones (id_reason, cve_reason, desc_reason) VALUES
  (1, 'ENT', 'Entregado sin novedad'),
  (2, 'NOE', 'El cliente no se encontraba'),
  (3, 'DIR', 'La dirección es incorrecta'),
  (4, 'REC', 'El cliente rechazó el pedido'),
  (5, 'CAN', 'El cliente canceló el pedido'),
  (6, 'DEM', 'Demora excesiva');

CREATE TABLE ordenes (
  id_orden INT AUTO_INCREMENT PRIMARY KEY,
  id_usuario INT,     -- the client; NULL for an order of the call centre
  id_pedido_cc INT,   -- the call centre's own order id
  direccion_entrega VARCHAR(300),
  latitud DOUBLE,
  longitud DOUBLE,
  sucursal VARCHAR(50), -- branch code (sucursales.codigo_sucursal)
  id_status INT NOT NULL DEFAULT 1,
  id_repartidor INT,
  id_reason INT,
  calificacion INT,
  fecha DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
  fecha_fin DATETIME
);

CREATE TABLE orden_paquetes (id_orden INT NOT NULL, id_paquetes INT, cantidad INT, status TINYINT);
CREATE TABLE orden_productos (id_orden INT NOT NULL, sku_producto VARCHAR(50), cantidad INT, status TINYINT);
CREATE TABLE orden_complementos (id_orden INT NOT NULL, sku_complemento VARCHAR(50), cantidad INT, status TINYINT);

CREATE TABLE calificaciones (
  id_calificacion INT AUTO_INCREMENT PRIMARY KEY,
  id_usuario INT NOT NULL,
  calificacion DECIMAL(3,1) NOT NULL,
  mensaje VARCHAR(300),
  fecha DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

DELIMITER //

CREATE PROCEDURE Delivery_10_StartOrder(IN p_id_order INT, IN p_token VARCHAR(64),
  IN p_direccion_entrega VARCHAR(300), IN p_latitud DOUBLE, IN p_longitud DOUBLE,
  IN p_sucursal VARCHAR(50), IN p_jsonpaquete LONGTEXT, IN p_jsonproductos LONGTEXT,
  IN p_jsoncomplemento LONGTEXT)
BEGIN
  DECLARE v_usuario INT DEFAULT fn_usuario_token(p_token);
  DECLARE v_orden INT;
  IF v_usuario IS NULL THEN
    SELECT 'E002' AS ResponseCode, 'Token no válido' AS Message, 0 AS Activo, 0 AS id_Order;
  ELSE
    INSERT INTO ordenes (id_usuario, direccion_entrega, latitud, longitud, sucursal)
    VALUES (v_usuario, p_direccion_entrega, p_latitud, p_longitud, p_sucursal);
    SET v_orden = LAST_INSERT_ID();
    INSERT INTO orden_paquetes (id_orden, id_paquetes, cantidad, status)
    SELECT v_orden, j.id_paquetes, j.cantidad, j.status FROM JSON_TABLE(IFNULL(p_jsonpaquete, '[]'), '$[*]' COLUMNS (
      id_paquetes INT PATH '$.id_paquetes', cantidad INT PATH '$.cantidad', status BOOLEAN PATH '$.status')) j;
    INSERT INTO orden_productos (id_orden, sku_producto, cantidad, status)
    SELECT v_orden, j.sku, j.cantidad, j.status FROM JSON_TABLE(IFNULL(p_jsonproductos, '[]'), '$[*]' COLUMNS (
      sku VARCHAR(50) PATH '$.sku_producto', cantidad INT PATH '$.cantidad', status BOOLEAN PATH '$.status')) j;
    INSERT INTO orden_complementos (id_orden, sku_complemento, cantidad, status)
    SELECT v_orden, j.sku, j.cantidad, j.status FROM JSON_TABLE(IFNULL(p_jsoncomplemento, '[]'), '$[*]' COLUMNS (
      sku VARCHAR(50) PATH '$.sku_complemento', cantidad INT PATH '$.cantidad', status BOOLEAN PATH '$.status')) j;
    SELECT 'OK' AS ResponseCode, 'Orden creada' AS Message, 1 AS Activo, v_orden AS id_Order;
  END IF;
END//

-- Open orders as compact JSON; an empty detail list is written as 0 and no courier as 0.
CREATE PROCEDURE Delivery_08_GetOrders(IN p_token VARCHAR(64))
BEGIN
  DECLARE v_usuario INT DEFAULT fn_usuario_token(p_token);
  IF v_usuario IS NULL THEN
    SELECT 'E002' AS ResponseCode, 'Token no válido' AS Message, 0 AS Activo, '[]' AS Orden;
  ELSE
    SELECT 'OK' AS ResponseCode, 'Órdenes en curso' AS Message, 1 AS Activo,
      JSON_COMPACT(IFNULL(JSON_ARRAYAGG(JSON_OBJECT(
        'id_orden', o.id_orden, 'folio', o.id_orden, 'fecha', o.fecha,
        'direccion_entrega', o.direccion_entrega, 'latitud', o.latitud, 'longitud', o.longitud,
        'sucursal', o.sucursal, 'status_viaje', e.status_viaje, 'cve_semaforo', e.cve_semaforo,
        'semaforo_descripcion', e.semaforo_descripcion,
        'paquetes', JSON_EXTRACT(IFNULL((SELECT JSON_ARRAYAGG(JSON_OBJECT('id_paquetes', d.id_paquetes,
          'cantidad', d.cantidad, 'status', d.status = 1)) FROM orden_paquetes d WHERE d.id_orden = o.id_orden), '0'), '$'),
        'complementos', JSON_EXTRACT(IFNULL((SELECT JSON_ARRAYAGG(JSON_OBJECT('sku_complemento', d.sku_complemento,
          'cantidad', d.cantidad, 'status', d.status = 1)) FROM orden_complementos d WHERE d.id_orden = o.id_orden), '0'), '$'),
        'productos_u', JSON_EXTRACT(IFNULL((SELECT JSON_ARRAYAGG(JSON_OBJECT('sku_producto', d.sku_producto,
          'cantidad', d.cantidad, 'status', d.status = 1)) FROM orden_productos d WHERE d.id_orden = o.id_orden), '0'), '$'),
        'repartidorAsignado', JSON_EXTRACT(IFNULL((SELECT JSON_OBJECT('id_repartidor', r.id_usuario,
          'nombre', CONCAT_WS(' ', r.nombre, r.apellido), 'telefono', r.telefono, 'modelo_vehiculo', r.modelo_vehiculo,
          'latitud', r.latitud, 'longitud', r.longitud) FROM usuarios r WHERE r.id_usuario = o.id_repartidor), '0'), '$')
      ) ORDER BY o.id_orden), '[]')) AS Orden
    FROM ordenes o JOIN estatus_orden e ON e.id_status = o.id_status
    WHERE o.id_usuario = v_usuario AND e.final = 0;
  END IF;
END//

CREATE PROCEDURE Delivery_Repartidor_Asignacion_Orden(IN p_token VARCHAR(64), IN p_id_orden INT)
BEGIN
  DECLARE v_repartidor INT DEFAULT fn_repartidor_token(p_token);
  IF v_repartidor IS NULL THEN
    SELECT 'E002' AS ResponseCode, 'Token no válido' AS Message, 0 AS Activo;
  ELSEIF NOT EXISTS (SELECT 1 FROM ordenes o JOIN estatus_orden e ON e.id_status = o.id_status
                     WHERE o.id_orden = p_id_orden AND e.final = 0) THEN
    SELECT 'E007' AS ResponseCode, 'La orden no existe o ya terminó' AS Message, 0 AS Activo;
  ELSEIF EXISTS (SELECT 1 FROM ordenes WHERE id_orden = p_id_orden AND id_repartidor <> v_repartidor) THEN
    SELECT 'E008' AS ResponseCode, 'La orden ya tiene repartidor' AS Message, 0 AS Activo;
  ELSE
    UPDATE ordenes SET id_repartidor = v_repartidor, id_status = 2 WHERE id_orden = p_id_orden;
    UPDATE usuarios SET status_repartidor = 2 WHERE id_usuario = v_repartidor;
    SELECT 'OK' AS ResponseCode, 'Orden asignada' AS Message, 1 AS Activo;
  END IF;
END//

CREATE PROCEDURE Delivery_Repartidor_Liberar(IN p_token VARCHAR(64))
BEGIN
  DECLARE v_repartidor INT DEFAULT fn_repartidor_token(p_token);
  IF v_repartidor IS NULL THEN
    SELECT 'E002' AS ResponseCode, 'Token no válido' AS Message, 0 AS Activo;
  ELSE
    UPDATE usuarios SET status_repartidor = 1 WHERE id_usuario = v_repartidor;
    SELECT 'OK' AS ResponseCode, 'Repartidor disponible' AS Message, 1 AS Activo;
  END IF;
END//

CREATE PROCEDURE Delivery_09_getReason(IN p_token VARCHAR(64))
BEGIN
  IF fn_usuario_token(p_token) IS NULL THEN
    SELECT 'E002' AS ResponseCode, 'Token no válido' AS Message, 0 AS Activo;
  ELSE
    SELECT 'OK' AS ResponseCode, 'Razones' AS Message, 1 AS Activo, id_reason, cve_reason, desc_reason
    FROM razones ORDER BY id_reason;
  END IF;
END//

CREATE PROCEDURE Delivery_12_Cancel(IN p_token VARCHAR(64), IN p_folio INT)
BEGIN
  DECLARE v_usuario INT DEFAULT fn_usuario_token(p_token);
  IF v_usuario IS NULL THEN
    SELECT 'E002' AS ResponseCode, 'Token no válido' AS Message, 0 AS Activo;
  ELSEIF NOT EXISTS (SELECT 1 FROM ordenes o JOIN estatus_orden e ON e.id_status = o.id_status
                     WHERE o.id_orden = p_folio AND o.id_usuario = v_usuario AND e.final = 0) THEN
    SELECT 'E007' AS ResponseCode, 'La orden no existe o ya terminó' AS Message, 0 AS Activo;
  ELSE
    UPDATE ordenes SET id_status = 7, id_reason = 5, fecha_fin = NOW() WHERE id_orden = p_folio;
    SELECT 'OK' AS ResponseCode, 'Orden cancelada' AS Message, 1 AS Activo;
  END IF;
END//

-- The client or the courier of an open order closes it with a final state, a reason and a rating.
CREATE PROCEDURE Delivery_11_EndOrder(IN p_token VARCHAR(64), IN p_folio INT, IN p_state INT,
  IN p_cve_reason INT, IN p_rate INT)
BEGIN
  DECLARE v_usuario INT DEFAULT fn_usuario_token(p_token);
  IF v_usuario IS NULL THEN
    SELECT 'E002' AS ResponseCode, 'Token no válido' AS Message, 0 AS Activo;
  ELSEIF NOT EXISTS (SELECT 1 FROM ordenes o JOIN estatus_orden e ON e.id_status = o.id_status
                     WHERE o.id_orden = p_folio AND v_usuario IN (o.id_usuario, o.id_repartidor) AND e.final = 0) THEN
    SELECT 'E007' AS ResponseCode, 'La orden no existe o ya terminó' AS Message, 0 AS Activo;
  ELSEIF NOT EXISTS (SELECT 1 FROM estatus_orden WHERE id_status = p_state AND final = 1) THEN
    SELECT 'E009' AS ResponseCode, 'El estado no cierra la orden' AS Message, 0 AS Activo;
  ELSE
    UPDATE ordenes SET id_status = p_state, id_reason = p_cve_reason, calificacion = p_rate, fecha_fin = NOW()
    WHERE id_orden = p_folio;
    SELECT 'OK' AS ResponseCode, 'Orden terminada' AS Message, 1 AS Activo;
  END IF;
END//

CREATE PROCEDURE Delivery_07_Complete(IN p_token VARCHAR(64))
BEGIN
  DECLARE v_usuario INT DEFAULT fn_usuario_token(p_token);
  IF v_usuario IS NULL THEN
    SELECT 'E002' AS ResponseCode, 'Token no válido' AS Message, 0 AS Activo;
  ELSE
    SELECT 'OK' AS ResponseCode, 'Órdenes terminadas' AS Message, 1 AS Activo,
      o.id_orden AS id_order_g, r.modelo_vehiculo, o.id_orden AS folio, o.fecha,
      CONCAT_WS(' ', r.nombre, r.apellido) AS name_repartidor, o.direccion_entrega AS address_delivery,
      COALESCE(s.nombre, o.sucursal) AS descripcion_viaje, z.desc_reason AS observations,
      e.cve_semaforo, e.semaforo_descripcion, e.status_viaje,
      TIME_FORMAT(TIMEDIFF(o.fecha_fin, o.fecha), '%H:%i') AS tea, e.imagen
    FROM ordenes o
      JOIN estatus_orden e ON e.id_status = o.id_status
      LEFT JOIN usuarios r ON r.id_usuario = o.id_repartidor
      LEFT JOIN sucursales s ON s.codigo_sucursal = o.sucursal
      LEFT JOIN razones z ON z.id_reason = o.id_reason
    WHERE v_usuario IN (o.id_usuario, o.id_repartidor) AND e.final = 1
    ORDER BY o.id_orden;
  END IF;
END//

CREATE PROCEDURE Delivery_14_putRate(IN p_token VARCHAR(64), IN p_rate VARCHAR(20), IN p_mssg VARCHAR(300))
BEGIN
  DECLARE v_usuario INT DEFAULT fn_usuario_token(p_token);
  IF v_usuario IS NULL THEN
    SELECT 'E002' AS ResponseCode, 'Token no válido' AS Message, 0 AS Activo;
  ELSE
    INSERT INTO calificaciones (id_usuario, calificacion, mensaje) VALUES (v_usuario, p_rate, p_mssg);
    SELECT 'OK' AS ResponseCode, 'Calificación guardada' AS Message, 1 AS Activo;
  END IF;
END//

CREATE PROCEDURE Delivery_14_Calificacion_Promedio(IN p_tkn VARCHAR(64))
BEGIN
  DECLARE v_usuario INT DEFAULT fn_usuario_token(p_tkn);
  IF v_usuario IS NULL THEN
    SELECT 'E002' AS ResponseCode, 'Token no válido' AS Message, 0 AS Activo;
  ELSE
    SELECT 'OK' AS ResponseCode, 'Calificación del día' AS Message, 1 AS Activo,
      IFNULL(AVG(calificacion), 0) AS Promedio
    FROM calificaciones WHERE id_usuario = v_usuario AND fecha >= CURDATE();
  END IF;
END//

DELIMITER ;
