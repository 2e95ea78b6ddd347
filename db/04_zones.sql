-- Zones (colonias) drawn by the admin side, their drivers, and the orders of the call centre.

CREATE TABLE colonias (
  id_colonia INT PRIMARY KEY,
  nombre VARCHAR(150) NOT NULL,
  zona LONGTEXT, -- polygon: JSON [{Latitud, Longitud}]
  latitud VARCHAR(30), -- perimeter: centre, radius, colour
  longitud VARCHAR(30),
  radio DECIMAL(12,2),
  color VARCHAR(30)
);

CREATE TABLE colonia_conductores (
  id_colonia INT NOT NULL,
  id_repartidor INT NOT NULL,
  PRIMARY KEY (id_colonia, id_repartidor)
);

CREATE TABLE pedidos (
  id_pedido INT AUTO_INCREMENT PRIMARY KEY,
  id_orden INT NOT NULL,
  fecha DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

DELIMITER //

CREATE PROCEDURE Delivery_22_Asignacion_de_zonas(IN p_tkn VARCHAR(64), IN p_znas LONGTEXT, IN p_id INT,
  IN p_nme VARCHAR(150))
BEGIN
  IF fn_usuario_token(p_tkn) IS NULL THEN
    SELECT 'E002' AS ResponseCode, 'Token no válido' AS Message, 0 AS Activo;
  ELSE
    INSERT INTO colonias (id_colonia, nombre, zona) VALUES (p_id, p_nme, p_znas)
    ON DUPLICATE KEY UPDATE nombre = p_nme, zona = p_znas;
    SELECT 'OK' AS ResponseCode, 'Zona guardada' AS Message, 1 AS Activo;
  END IF;
END//

-- The colonias with their polygon points in location: @Switch 1 every colonia, 0 only those
-- without a driver assigned.
CREATE PROCEDURE Delivery_colonias_prueba(IN p_token VARCHAR(64), IN p_switch BOOLEAN)
BEGIN
  IF fn_usuario_token(p_token) IS NULL THEN
    SELECT 'E002' AS ResponseCode, 'Token no válido' AS Message, 0 AS Activo;
  ELSE
    SELECT JSON_COMPACT(JSON_ARRAY(JSON_OBJECT('ResponseCode', 'OK', 'Message', 'Colonias', 'Activo', 1,
      'colonias', JSON_EXTRACT(IFNULL((SELECT JSON_ARRAYAGG(JSON_OBJECT('id_colonia', c.id_colonia,
        'nombre', c.nombre, 'latitud', c.latitud, 'longitud', c.longitud, 'radio', c.radio, 'color', c.color,
        'location', JSON_EXTRACT(IFNULL(c.zona, '[]'), '$')) ORDER BY c.id_colonia)
        FROM colonias c WHERE p_switch OR NOT EXISTS (SELECT 1 FROM colonia_conductores a WHERE a.id_colonia = c.id_colonia)),
        '[]'), '$')
    ))) AS zonas;
  END IF;
END//

CREATE PROCEDURE Delivery_23_coloniasPerimetro(IN p_token VARCHAR(64), IN p_idcolonia INT,
  IN p_lat VARCHAR(30), IN p_lon VARCHAR(30), IN p_rat DECIMAL(12,2), IN p_color VARCHAR(30))
BEGIN
  IF fn_usuario_token(p_token) IS NULL THEN
    SELECT 'E002' AS ResponseCode, 'Token no válido' AS Message, 0 AS Active;
  ELSEIF NOT EXISTS (SELECT 1 FROM colonias WHERE id_colonia = p_idcolonia) THEN
    SELECT 'E011' AS ResponseCode, 'La colonia no existe' AS Message, 0 AS Active;
  ELSE
    UPDATE colonias SET latitud = p_lat, longitud = p_lon, radio = p_rat, color = p_color
    WHERE id_colonia = p_idcolonia;
    SELECT 'OK' AS ResponseCode, 'Perímetro guardado' AS Message, 1 AS Active;
  END IF;
END//

CREATE PROCEDURE Delivery_25_asignacionConductorescolonias(IN p_token VARCHAR(64), IN p_driverid INT,
  IN p_coloniaid INT)
BEGIN
  IF fn_usuario_token(p_token) IS NULL THEN
    SELECT 'E002' AS ResponseCode, 'Token no válido' AS Message, 0 AS Activo;
  ELSEIF NOT EXISTS (SELECT 1 FROM usuarios WHERE id_usuario = p_driverid AND id_perfil = 2) THEN
    SELECT 'E012' AS ResponseCode, 'El conductor no existe' AS Message, 0 AS Activo;
  ELSEIF NOT EXISTS (SELECT 1 FROM colonias WHERE id_colonia = p_coloniaid) THEN
    SELECT 'E011' AS ResponseCode, 'La colonia no existe' AS Message, 0 AS Activo;
  ELSE
    INSERT IGNORE INTO colonia_conductores (id_colonia, id_repartidor) VALUES (p_coloniaid, p_driverid);
    SELECT 'OK' AS ResponseCode, 'Conductor asignado' AS Message, 1 AS Activo;
  END IF;
END//

CREATE PROCEDURE Delivery_33_Eliminar_Zonas(IN p_token VARCHAR(64), IN p_idc INT)
BEGIN
  IF fn_usuario_token(p_token) IS NULL THEN
    SELECT 'E002' AS ResponseCode, 'Token no válido' AS Message, 0 AS Activo;
  ELSEIF NOT EXISTS (SELECT 1 FROM colonias WHERE id_colonia = p_idc) THEN
    SELECT 'E011' AS ResponseCode, 'La colonia no existe' AS Message, 0 AS Activo;
  ELSE
    DELETE FROM colonia_conductores WHERE id_colonia = p_idc;
    DELETE FROM colonias WHERE id_colonia = p_idc;
    SELECT 'OK' AS ResponseCode, 'Zona eliminada' AS Message, 1 AS Activo;
  END IF;
END//

-- A call-centre order with its position becomes a delivery order.
CREATE PROCEDURE Delivery_CallCenter_To_Callero(IN p_id_pedido_cc INT, IN p_lat_cc VARCHAR(30),
  IN p_lon_cc VARCHAR(30))
BEGIN
  INSERT INTO ordenes (id_pedido_cc, latitud, longitud) VALUES (p_id_pedido_cc, p_lat_cc, p_lon_cc);
  SELECT LAST_INSERT_ID() AS id_orden;
END//

-- A delivery order goes on to the pedidos table; an unknown order answers no row.
CREATE PROCEDURE Delivery_Set_Order_To_Pedidos(IN p_id_orden_delivery INT)
BEGIN
  IF EXISTS (SELECT 1 FROM ordenes WHERE id_orden = p_id_orden_delivery) THEN
    INSERT INTO pedidos (id_orden) VALUES (p_id_orden_delivery);
    SELECT LAST_INSERT_ID() AS id_pedido, p_id_orden_delivery AS id_orden;
  END IF;
END//

-- The call centre cancels its order in delivery; an unknown or closed order answers no row.
CREATE PROCEDURE Delivery_Cancelacion_CC_Callero(IN p_id_pedido INT)
BEGIN
  UPDATE ordenes SET id_status = 7, fecha_fin = NOW()
  WHERE id_pedido_cc = p_id_pedido AND id_status IN (SELECT id_status FROM estatus_orden WHERE final = 0);
  IF ROW_COUNT() > 0 THEN
    SELECT id_orden FROM ordenes WHERE id_pedido_cc = p_id_pedido;
  END IF;
END//

-- Delivery cancels the order towards the call centre; an unknown or closed order answers no row.
CREATE PROCEDURE Delivery_Cancelacion_Callero_CC(IN p_id_orden INT)
BEGIN
  UPDATE ordenes SET id_status = 7, fecha_fin = NOW()
  WHERE id_orden = p_id_orden AND id_status IN (SELECT id_status FROM estatus_orden WHERE final = 0);
  IF ROW_COUNT() > 0 THEN
    SELECT p_id_orden AS id_orden, id_pedido_cc FROM ordenes WHERE id_orden = p_id_orden;
  END IF;
END//

DELIMITER ;
