-- Users and profiles: registration, login, password, menu options of each app and profile.
-- Every procedure answers the status columns ResponseCode, Message, Activo (1 success, 0 failure).

CREATE TABLE perfiles (
  id_perfil INT PRIMARY KEY,
  perfil VARCHAR(50) NOT NULL,
  id_app INT NOT NULL -- the app this profile uses
);

INSERT INTO perfiles (id_perfil, perfil, id_app) VALUES
  (1, 'Cliente', 1),
  (2, 'Repartidor', 2),
  (3, 'Administrador', 3),
  (4, 'Call center', 3);

CREATE TABLE usuarios (
  id_usuario INT AUTO_INCREMENT PRIMARY KEY,
  nombre VARCHAR(100) NOT NULL,
  apellido VARCHAR(100),
  telefono VARCHAR(30),
  email VARCHAR(150) NOT NULL UNIQUE,
  pwd VARCHAR(100) COLLATE utf8mb4_bin NOT NULL,
  fecha_nacimiento DATE,
  token VARCHAR(64) COLLATE utf8mb4_bin NOT NULL UNIQUE,
  id_google VARCHAR(50) UNIQUE,
  img VARCHAR(300),
  logeado TINYINT NOT NULL DEFAULT 0,
  id_perfil INT NOT NULL DEFAULT 1,
  status_repartidor INT NOT NULL DEFAULT 1, -- couriers: 1 available, 2 busy
  modelo_vehiculo VARCHAR(100),
  latitud VARCHAR(30), -- couriers: current position
  longitud VARCHAR(30),
  fecha_alta DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

CREATE TABLE menu_opciones (
  id_app INT NOT NULL,
  id_perfil INT NOT NULL,
  posicion INT NOT NULL,
  cve_object VARCHAR(50) NOT NULL,
  obj_name VARCHAR(100) NOT NULL,
  access_flag INT NOT NULL,
  PRIMARY KEY (id_app, id_perfil, cve_object)
);

INSERT INTO menu_opciones (id_app, id_perfil, posicion, cve_object, obj_name, access_flag) VALUES
  (1, 1, 1, 'MNU_ORDENAR', 'Ordenar', 1),
  (1, 1, 2, 'MNU_MIS_PEDIDOS', 'Mis pedidos', 1),
  (1, 1, 3, 'MNU_HISTORIAL', 'Historial', 1),
  (1, 1, 4, 'MNU_PERFIL', 'Mi perfil', 1),
  (2, 2, 1, 'MNU_ORDENES', 'Órdenes por tomar', 1),
  (2, 2, 2, 'MNU_RUTA', 'Mi ruta', 1),
  (2, 2, 3, 'MNU_DOCUMENTOS', 'Documentación', 1),
  (2, 2, 4, 'MNU_CALIFICACION', 'Mi calificación', 1),
  (3, 3, 1, 'MNU_ZONAS', 'Zonas', 1),
  (3, 3, 2, 'MNU_REPARTIDORES', 'Repartidores', 1),
  (3, 3, 3, 'MNU_ASIGNACION', 'Asignación de conductores', 1),
  (3, 4, 1, 'MNU_PEDIDOS_CC', 'Pedidos del call center', 1),
  (3, 4, 2, 'MNU_CANCELACIONES', 'Cancelaciones', 1),
  (3, 4, 3, 'MNU_ZONAS', 'Zonas', 0);

DELIMITER //

-- The user that a token belongs to, or NULL.
CREATE FUNCTION fn_usuario_token(p_token VARCHAR(64)) RETURNS INT
READS SQL DATA
BEGIN
  RETURN (SELECT id_usuario FROM usuarios WHERE token = p_token);
END//

-- The courier that a token belongs to, or NULL.
CREATE FUNCTION fn_repartidor_token(p_token VARCHAR(64)) RETURNS INT
READS SQL DATA
BEGIN
  RETURN (SELECT id_usuario FROM usuarios WHERE token = p_token AND id_perfil = 2);
END//

CREATE PROCEDURE Delivery_20_Registro(IN p_usrname VARCHAR(100), IN p_lstname VARCHAR(100),
  IN p_phone VARCHAR(30), IN p_address VARCHAR(150), IN p_pwd VARCHAR(100))
BEGIN
  IF EXISTS (SELECT 1 FROM usuarios WHERE email = p_address) THEN
    SELECT 'E003' AS ResponseCode, 'El correo ya está registrado' AS Message, 0 AS Activo;
  ELSE
    INSERT INTO usuarios (nombre, apellido, telefono, email, pwd, token, id_perfil)
    VALUES (p_usrname, p_lstname, p_phone, p_address, p_pwd, UUID(), 1);
    SELECT 'OK' AS ResponseCode, 'Registro exitoso' AS Message, 1 AS Activo;
  END IF;
END//

CREATE PROCEDURE Delivery_01_Login_Client(IN p_user VARCHAR(150), IN p_pwd VARCHAR(100))
BEGIN
  DECLARE v_usuario INT DEFAULT (SELECT id_usuario FROM usuarios WHERE email = p_user AND pwd = p_pwd);
  IF v_usuario IS NULL THEN
    SELECT 'E004' AS ResponseCode, 'Usuario o contraseña incorrectos' AS Message, 0 AS Activo;
  ELSE
    UPDATE usuarios SET logeado = 1 WHERE id_usuario = v_usuario;
    SELECT 'OK' AS ResponseCode, 'Bienvenido' AS Message, 1 AS Activo, u.nombre AS Nombre,
      u.email AS Usuario, u.apellido AS Apellido, u.img, u.token, u.logeado, u.id_perfil, p.perfil
    FROM usuarios u JOIN perfiles p ON p.id_perfil = u.id_perfil
    WHERE u.id_usuario = v_usuario;
  END IF;
END//

CREATE PROCEDURE Delivery_01_Login_Google(IN p_id_google VARCHAR(50))
BEGIN
  DECLARE v_usuario INT DEFAULT (SELECT id_usuario FROM usuarios WHERE id_google = p_id_google);
  IF v_usuario IS NULL THEN
    SELECT 'E005' AS ResponseCode, 'La cuenta de Google no está registrada' AS Message, 0 AS Activo;
  ELSE
    UPDATE usuarios SET logeado = 1 WHERE id_usuario = v_usuario;
    SELECT 'OK' AS ResponseCode, 'Bienvenido' AS Message, 1 AS Activo, nombre AS Nombre,
      id_google AS Id_Google, email AS Usuario, apellido AS Apellido, img, token, logeado
    FROM usuarios WHERE id_usuario = v_usuario;
  END IF;
END//

CREATE PROCEDURE Delivery_03_Change_Password(IN p_email VARCHAR(150), IN p_oldpwd VARCHAR(100),
  IN p_newpwd VARCHAR(100))
BEGIN
  IF EXISTS (SELECT 1 FROM usuarios WHERE email = p_email AND pwd = p_oldpwd) THEN
    UPDATE usuarios SET pwd = p_newpwd WHERE email = p_email;
    SELECT 'OK' AS ResponseCode, 'Contraseña actualizada' AS Message, 1 AS Activo;
  ELSE
    SELECT 'E004' AS ResponseCode, 'Usuario o contraseña incorrectos' AS Message, 0 AS Activo;
  END IF;
END//

CREATE PROCEDURE Delivery_05_Menu(IN p_token VARCHAR(64), IN p_idapp INT)
BEGIN
  DECLARE v_perfil INT DEFAULT (SELECT id_perfil FROM usuarios WHERE token = p_token);
  IF v_perfil IS NULL THEN
    SELECT 1 AS orden, 'E002' AS ResponseCode, 'Token no válido' AS Message, 0 AS Activo;
  ELSE
    SELECT 1 AS orden, 0 AS posicion, 'OK' AS ResponseCode, 'Menú' AS Message, 1 AS Activo
    UNION ALL
    SELECT 2, posicion, cve_object, obj_name, access_flag
    FROM menu_opciones WHERE id_app = p_idapp AND id_perfil = v_perfil
    ORDER BY orden, posicion;
  END IF;
END//

CREATE PROCEDURE Delivery_06_putcliente(IN p_id_usuario INT)
BEGIN
  IF EXISTS (SELECT 1 FROM usuarios WHERE id_usuario = p_id_usuario) THEN
    UPDATE usuarios SET id_perfil = 1 WHERE id_usuario = p_id_usuario;
    SELECT 1 AS Activo;
  ELSE
    SELECT 0 AS Activo;
  END IF;
END//

CREATE PROCEDURE Delivery_Registro_nuevo(IN p_nombre VARCHAR(100), IN p_apellido VARCHAR(100),
  IN p_correo VARCHAR(150), IN p_telefono VARCHAR(30), IN p_fecha_nacimiento DATE,
  IN p_pwd VARCHAR(100), IN p_token VARCHAR(64), IN p_id_perfil INT)
BEGIN
  IF EXISTS (SELECT 1 FROM usuarios WHERE email = p_correo) THEN
    SELECT 'E003' AS ResponseCode, 'El correo ya está registrado' AS Message, 0 AS Activo,
      NULL AS nombre, NULL AS apellido, NULL AS telefono, 0 AS perfil;
  ELSE
    INSERT INTO usuarios (nombre, apellido, telefono, email, pwd, fecha_nacimiento, token, id_perfil)
    VALUES (p_nombre, p_apellido, p_telefono, p_correo, p_pwd, p_fecha_nacimiento, p_token, p_id_perfil);
    SELECT 'OK' AS ResponseCode, 'Registro exitoso' AS Message, 1 AS Activo,
      p_nombre AS nombre, p_apellido AS apellido, p_telefono AS telefono, p_id_perfil AS perfil;
  END IF;
END//

CREATE PROCEDURE Delivery_validar_Datos(IN p_usrname VARCHAR(100), IN p_lastname VARCHAR(100),
  IN p_address VARCHAR(150))
BEGIN
  IF EXISTS (SELECT 1 FROM usuarios WHERE nombre = p_usrname AND apellido = p_lastname AND email = p_address) THEN
    SELECT 'OK' AS ResponseCode, 'Datos correctos' AS Message, 1 AS Activo, email, pwd AS password
    FROM usuarios WHERE nombre = p_usrname AND apellido = p_lastname AND email = p_address;
  ELSE
    SELECT 'E006' AS ResponseCode, 'Los datos no corresponden a ninguna cuenta' AS Message, 0 AS Activo;
  END IF;
END//

DELIMITER ;
