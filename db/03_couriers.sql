-- Couriers: positions, routes, courier lists, nearest couriers, driver documents.
-- A courier is a user of profile 2; his current position and status are kept in usuarios.

CREATE TABLE posiciones (
  id_posicion INT AUTO_INCREMENT PRIMARY KEY,
  id_usuario INT NOT NULL,
  id_orden INT, -- the user's open order when the position was sent
  lon VARCHAR(30),
  lat VARCHAR(30),
  tiempo VARCHAR(40), -- the time as the app sent it
  fecha DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

CREATE TABLE documentos (
  id_documento INT AUTO_INCREMENT PRIMARY KEY,
  id_usuario INT NOT NULL,
  doc LONGTEXT NOT NULL,
  tipo INT NOT NULL,
  fecha DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

DELIMITER //

CREATE PROCEDURE Delivery_26_SetDriverPosition(IN p_token VARCHAR(64), IN p_lon VARCHAR(30), IN p_lat VARCHAR(30))
BEGIN
  DECLARE v_repartidor INT DEFAULT fn_repartidor_token(p_token);
  IF v_repartidor IS NULL THEN
    SELECT 'E002' AS ResponseCode, 'Token no válido' AS Message, 0 AS Activo;
  ELSE
    UPDATE usuarios SET longitud = p_lon, latitud = p_lat WHERE id_usuario = v_repartidor;
    SELECT 'OK' AS ResponseCode, 'Posición guardada' AS Message, 1 AS Activo;
  END IF;
END//

CREATE PROCEDURE Delivery_24_GetRepartidores(IN p_token VARCHAR(64))
BEGIN
  IF fn_usuario_token(p_token) IS NULL THEN
    SELECT 'E002' AS ResponseCode, 'Token no válido' AS Message, 0 AS Activo;
  ELSE
    SELECT 'OK' AS ResponseCode, 'Repartidores' AS Message, 1 AS Activo,
      CONCAT_WS(' ', nombre, apellido) AS Nombre, status_repartidor AS Status, id_usuario AS ID,
      latitud AS Latitud, longitud AS Longitud
    FROM usuarios WHERE id_perfil = 2 ORDER BY id_usuario;
  END IF;
END//

CREATE PROCEDURE Delivery_15_externalUserList(IN p_tkn VARCHAR(64), IN p_status INT)
BEGIN
  IF fn_usuario_token(p_tkn) IS NULL THEN
    SELECT 'E002' AS ResponseCode, 'Token no válido' AS Message, 0 AS Activo;
  ELSE
    SELECT 'OK' AS ResponseCode, 'Repartidores' AS Message, 1 AS Activo,
      CONCAT_WS(' ', nombre, apellido) AS Name, id_usuario AS idrepartidor,
      latitud AS latitudRepartidor, longitud AS longitudRepartidor
    FROM usuarios WHERE id_perfil = 2 AND status_repartidor = p_status ORDER BY id_usuario;
  END IF;
END//

-- Stores a position of the token's user, tied to his open order as courier, else as client.
CREATE PROCEDURE Delivery_17_SendUserPosition(IN p_token VARCHAR(64), IN p_lon VARCHAR(30),
  IN p_lat VARCHAR(30), IN p_time VARCHAR(40))
BEGIN
  DECLARE v_usuario INT DEFAULT fn_usuario_token(p_token);
  IF v_usuario IS NULL THEN
    SELECT 'E002' AS ResponseCode, 'Token no válido' AS Message, 0 AS Activo;
  ELSE
    INSERT INTO posiciones (id_usuario, id_orden, lon, lat, tiempo)
    VALUES (v_usuario, (SELECT o.id_orden FROM ordenes o JOIN estatus_orden e ON e.id_status = o.id_status
                        WHERE e.final = 0 AND v_usuario IN (o.id_repartidor, o.id_usuario)
                        ORDER BY o.id_repartidor = v_usuario DESC, o.id_orden DESC LIMIT 1),
            p_lon, p_lat, p_time);
    SELECT 'OK' AS ResponseCode, 'Posición guardada' AS Message, 1 AS Activo;
  END IF;
END//

CREATE PROCEDURE Delivery_18_getpackagePosition(IN p_token VARCHAR(64), IN p_folio INT)
BEGIN
  DECLARE v_usuario INT DEFAULT fn_usuario_token(p_token);
  IF v_usuario IS NULL THEN
    SELECT 'E002' AS ResponseCode, 'Token no válido' AS Message, 0 AS Activo;
  ELSEIF NOT EXISTS (SELECT 1 FROM ordenes WHERE id_orden = p_folio AND v_usuario IN (id_usuario, id_repartidor)) THEN
    SELECT 'E007' AS ResponseCode, 'La orden no existe' AS Message, 0 AS Activo;
  ELSE
    SELECT 'OK' AS ResponseCode, 'Posiciones' AS Message, 1 AS Activo, id_orden AS orden, lon, lat
    FROM posiciones WHERE id_orden = p_folio ORDER BY id_posicion;
  END IF;
END//

CREATE PROCEDURE Delivery_16_defineRoute(IN p_token VARCHAR(64))
BEGIN
  DECLARE v_repartidor INT DEFAULT fn_repartidor_token(p_token);
  IF v_repartidor IS NULL THEN
    SELECT 'E002' AS ResponseCode, 'Token no válido' AS Message, 0 AS Activo;
  ELSE
    SELECT 'OK' AS ResponseCode, 'Ruta' AS Message, 1 AS Activo, o.id_orden AS id_order,
      o.longitud AS lon, o.latitud AS lat
    FROM ordenes o JOIN estatus_orden e ON e.id_status = o.id_status
    WHERE o.id_repartidor = v_repartidor AND e.final = 0 ORDER BY o.id_orden;
  END IF;
END//

-- For each order waiting for a courier, the couriers with a known position by distance (km)
-- from the order's branch, nearest first. A bad token answers no row.
CREATE PROCEDURE Delivery_Repartidores_MasCercanos(IN p_token VARCHAR(64))
BEGIN
  IF fn_usuario_token(p_token) IS NOT NULL THEN
    SELECT JSON_COMPACT(IFNULL(JSON_ARRAYAGG(JSON_OBJECT('id_repartidor', r.id_usuario,
      'distancia', ROUND(fn_distancia_km(s.latitud, s.longitud, r.latitud, r.longitud), 3),
      'id_orden', o.id_orden, 'suc', s.codigo_sucursal, 'disponible', IF(r.status_repartidor = 1, 1, 0))
      ORDER BY o.id_orden, fn_distancia_km(s.latitud, s.longitud, r.latitud, r.longitud)), '[]')) AS Repa
    FROM ordenes o
      JOIN sucursales s ON s.codigo_sucursal = o.sucursal
      JOIN usuarios r ON r.id_perfil = 2 AND r.latitud IS NOT NULL AND r.longitud IS NOT NULL
    WHERE o.id_status = 1 AND o.id_repartidor IS NULL;
  END IF;
END//

CREATE PROCEDURE Delivery_31_Set_Conductor_documentacion(IN p_token VARCHAR(64), IN p_doc LONGTEXT)
BEGIN
  DECLARE v_repartidor INT DEFAULT fn_repartidor_token(p_token);
  IF v_repartidor IS NULL THEN
    SELECT 'E002' AS ResponseCode, 'Token no válido' AS Message, 0 AS Activo;
  ELSE
    INSERT INTO documentos (id_usuario, doc, tipo)
    SELECT v_repartidor, j.doc, j.tipo FROM JSON_TABLE(IFNULL(p_doc, '[]'), '$[*]' COLUMNS (
      doc LONGTEXT PATH '$.doc', tipo INT PATH '$.tipo')) j;
    SELECT 'OK' AS ResponseCode, 'Documentación guardada' AS Message, 1 AS Activo;
  END IF;
END//

CREATE PROCEDURE Delivery_29_Get_Conductor_documentacion(IN p_tkn VARCHAR(64))
BEGIN
  DECLARE v_repartidor INT DEFAULT fn_repartidor_token(p_tkn);
  IF v_repartidor IS NULL THEN
    SELECT 'E002' AS ResponseCode, 'Token no válido' AS Message, 0 AS Activo;
  ELSE
    SELECT JSON_COMPACT(JSON_ARRAY(JSON_OBJECT('ResponseCode', 'OK', 'Message', 'Documentación', 'Activo', 1,
      'data', JSON_EXTRACT(IFNULL((SELECT JSON_ARRAYAGG(JSON_OBJECT('doc', doc, 'tipo', tipo) ORDER BY id_documento)
        FROM documentos WHERE id_usuario = v_repartidor), '[]'), '$')
    ))) AS documentacion;
  END IF;
END//

DELIMITER ;
