-- Catalogue: companies, branches, classifications, products, categories, ingredients,
-- complements and the splash of each app. No endpoint writes it but the splash rows below.

CREATE TABLE categorias (
  id_categoria INT AUTO_INCREMENT PRIMARY KEY,
  categoria VARCHAR(100) NOT NULL
);

CREATE TABLE empresas (
  id_empresa INT AUTO_INCREMENT PRIMARY KEY,
  codigo_empresa VARCHAR(50) NOT NULL UNIQUE,
  nombre VARCHAR(150) NOT NULL,
  id_categoria INT
);

CREATE TABLE sucursales (
  id_sucursal INT AUTO_INCREMENT PRIMARY KEY,
  id_empresa INT NOT NULL,
  codigo_sucursal VARCHAR(50) NOT NULL UNIQUE,
  nombre VARCHAR(150) NOT NULL,
  latitud DOUBLE NOT NULL,
  longitud DOUBLE NOT NULL,
  hora_apertura TIME,
  hora_cierre TIME
);

CREATE TABLE clasificaciones (
  id_clasificacion INT AUTO_INCREMENT PRIMARY KEY,
  id_empresa INT NOT NULL,
  nombre VARCHAR(100) NOT NULL
);

CREATE TABLE productos (
  sku VARCHAR(50) NOT NULL,
  id_sucursal INT NOT NULL,
  id_clasificacion INT NOT NULL,
  nombre VARCHAR(150) NOT NULL,
  precio DECIMAL(10,2) NOT NULL,
  imagen VARCHAR(300),
  PRIMARY KEY (id_sucursal, sku)
);

CREATE TABLE ingredientes (
  id_ingrediente INT AUTO_INCREMENT PRIMARY KEY,
  ingrediente VARCHAR(100) NOT NULL,
  precio DECIMAL(10,2) NOT NULL DEFAULT 0
);

CREATE TABLE complementos_grupo (
  id_grupo INT AUTO_INCREMENT PRIMARY KEY,
  id_sucursal INT NOT NULL,
  grupo VARCHAR(100) NOT NULL
);

CREATE TABLE complementos (
  sku VARCHAR(50) NOT NULL,
  id_grupo INT NOT NULL,
  nombre VARCHAR(100) NOT NULL,
  precio DECIMAL(10,2) NOT NULL DEFAULT 0,
  PRIMARY KEY (id_grupo, sku)
);

CREATE TABLE splash (
  id_app INT PRIMARY KEY,
  urlsplash VARCHAR(300) NOT NULL,
  rgbaColor VARCHAR(50) NOT NULL
);

INSERT INTO splash (id_app, urlsplash, rgbaColor) VALUES
  (1, 'http://delivery-images.example/imagenes/splash/clientes.png', 'rgba(255,152,0,1)'),
  (2, 'http://delivery-images.example/imagenes/splash/repartidores.png', 'rgba(33,150,243,1)'),
  (3, 'http://delivery-images.example/imagenes/splash/administracion.png', 'rgba(76,175,80,1)');

DELIMITER //

-- Great-circle distance in kilometres.
CREATE FUNCTION fn_distancia_km(p_lat1 DOUBLE, p_lon1 DOUBLE, p_lat2 DOUBLE, p_lon2 DOUBLE) RETURNS DOUBLE
DETERMINISTIC
BEGIN
  RETURN 6371 * 2 * ASIN(SQRT(POW(SIN(RADIANS(p_lat2 - p_lat1) / 2), 2)
    + COS(RADIANS(p_lat1)) * COS(RADIANS(p_lat2)) * POW(SIN(RADIANS(p_lon2 - p_lon1) / 2), 2)));
END//

-- Companies with their branches, classifications and products as compact JSON; @Modo 1 orders
-- each company's branches nearest first from the user's position, any other value by id.
CREATE PROCEDURE Delivery_19_getCompaniesData(IN p_token VARCHAR(64), IN p_modo INT,
  IN p_lat_usuario DOUBLE, IN p_long_usuario DOUBLE)
BEGIN
  IF fn_usuario_token(p_token) IS NULL THEN
    SELECT 'E002' AS ResponseCode, 'Token no válido' AS Message, 0 AS Activo, '[]' AS Menu;
  ELSE
    SELECT 'OK' AS ResponseCode, 'Empresas' AS Message, 1 AS Activo, JSON_COMPACT(IFNULL(JSON_ARRAYAGG(JSON_OBJECT(
      'Empresa_Nombre', e.nombre, 'Id_Empresa', e.id_empresa, 'Categoria', c.categoria,
      'Sucursales', JSON_EXTRACT(IFNULL((SELECT JSON_ARRAYAGG(JSON_OBJECT(
        'Codigo_Sucursal', s.codigo_sucursal, 'Sucursal_Nombre', s.nombre, 'Id_Sucursal', s.id_sucursal,
        'sucursalLat', CAST(s.latitud AS CHAR), 'sucursalLong', CAST(s.longitud AS CHAR),
        'sucursalApertura', s.hora_apertura, 'sucursalCierre', s.hora_cierre,
        'Clasificaciones', JSON_EXTRACT(IFNULL((SELECT JSON_ARRAYAGG(JSON_OBJECT(
          'Clasificacion_Nombre', cl.nombre,
          'producto', JSON_EXTRACT(IFNULL((SELECT JSON_ARRAYAGG(JSON_OBJECT(
            'Clave', p.sku, 'Nombre', p.nombre, 'Precio', CAST(p.precio AS CHAR), 'Banner', p.imagen) ORDER BY p.sku)
            FROM productos p WHERE p.id_sucursal = s.id_sucursal AND p.id_clasificacion = cl.id_clasificacion), '0'), '$')
          ) ORDER BY cl.id_clasificacion) FROM clasificaciones cl WHERE cl.id_empresa = e.id_empresa), '[]'), '$')
        ) ORDER BY CASE WHEN p_modo = 1 THEN fn_distancia_km(p_lat_usuario, p_long_usuario, s.latitud, s.longitud)
                        ELSE s.id_sucursal END)
        FROM sucursales s WHERE s.id_empresa = e.id_empresa), '[]'), '$')
    ) ORDER BY e.id_empresa), '[]')) AS Menu
    FROM empresas e LEFT JOIN categorias c ON c.id_categoria = e.id_categoria;
  END IF;
END//

CREATE PROCEDURE Delivery_GetMenuItems(IN p_id_empresa INT, IN p_cve_sucursal VARCHAR(50))
BEGIN
  SELECT e.codigo_empresa AS Empresa, e.id_empresa AS Id_Empresa, s.codigo_sucursal AS Sucursal,
    s.nombre AS Sucursal_Nombre, s.id_sucursal AS Id_Sucursal, s.latitud AS sucursalLat,
    s.longitud AS sucursalLong, s.hora_apertura AS sucursalApertura, s.hora_cierre AS sucursalCierre,
    cl.nombre AS `Clasificación`, p.sku AS Clave, p.nombre AS Nombre, CAST(p.precio AS CHAR) AS Precio,
    p.imagen AS Imagen
  FROM empresas e
    JOIN sucursales s ON s.id_empresa = e.id_empresa
    JOIN productos p ON p.id_sucursal = s.id_sucursal
    LEFT JOIN clasificaciones cl ON cl.id_clasificacion = p.id_clasificacion
  WHERE e.id_empresa = p_id_empresa AND s.codigo_sucursal = p_cve_sucursal
  ORDER BY cl.id_clasificacion, p.sku;
END//

CREATE PROCEDURE Delivery_27_CategoriasProductos(IN p_token VARCHAR(64))
BEGIN
  IF fn_usuario_token(p_token) IS NULL THEN
    SELECT 'E002' AS ResponseCode, 'Token no válido' AS Message, 0 AS Activo;
  ELSE
    SELECT 'OK' AS ResponseCode, 'Categorías' AS Message, 1 AS Activo, id_categoria, categoria
    FROM categorias ORDER BY id_categoria;
  END IF;
END//

CREATE PROCEDURE Delivery_32_Get_Ingredientes(IN p_tkn VARCHAR(64))
BEGIN
  IF fn_usuario_token(p_tkn) IS NULL THEN
    SELECT 'E002' AS ResponseCode, 'Token no válido' AS Message, 0 AS Activo;
  ELSE
    SELECT JSON_COMPACT(JSON_ARRAY(JSON_OBJECT('ResponseCode', 'OK', 'Message', 'Ingredientes', 'Activo', 1,
      'data', JSON_EXTRACT(IFNULL((SELECT JSON_ARRAYAGG(JSON_OBJECT('id_ingrediente', id_ingrediente,
        'ingrediente', ingrediente, 'precio', CAST(precio AS CHAR)) ORDER BY id_ingrediente) FROM ingredientes), '[]'), '$')
    ))) AS Ingredientes;
  END IF;
END//

-- A branch's complements by group, each group with its "producto" list (0 when empty).
CREATE PROCEDURE Delivery_Ingredientes_Extra(IN p_suc VARCHAR(50))
BEGIN
  DECLARE v_sucursal INT DEFAULT (SELECT id_sucursal FROM sucursales WHERE codigo_sucursal = p_suc);
  IF v_sucursal IS NULL THEN
    SELECT 'E010' AS ResponseCode, 'La sucursal no existe' AS Message, 0 AS Activo, '[]' AS complementos;
  ELSE
    SELECT 'OK' AS ResponseCode, 'Complementos' AS Message, 1 AS Activo, JSON_COMPACT(IFNULL(JSON_ARRAYAGG(JSON_OBJECT(
      'id_grupo', g.id_grupo, 'grupo', g.grupo,
      'producto', JSON_EXTRACT(IFNULL((SELECT JSON_ARRAYAGG(JSON_OBJECT('sku', c.sku, 'nombre', c.nombre,
        'precio', CAST(c.precio AS CHAR)) ORDER BY c.sku) FROM complementos c WHERE c.id_grupo = g.id_grupo), '0'), '$')
    ) ORDER BY g.id_grupo), '[]')) AS complementos
    FROM complementos_grupo g WHERE g.id_sucursal = v_sucursal;
  END IF;
END//

CREATE PROCEDURE Delivery_30_Get_Logo_Splash(IN p_token VARCHAR(64))
BEGIN
  DECLARE v_app INT DEFAULT (SELECT p.id_app FROM usuarios u JOIN perfiles p ON p.id_perfil = u.id_perfil
                             WHERE u.token = p_token);
  IF v_app IS NULL THEN
    SELECT 'E002' AS ResponseCode, 'Token no válido' AS Message, 0 AS Activo;
  ELSE
    SELECT JSON_COMPACT(JSON_ARRAY(JSON_OBJECT('ResponseCode', 'OK', 'Message', 'Splash', 'Activo', 1,
      'data', JSON_EXTRACT(IFNULL((SELECT JSON_ARRAYAGG(JSON_OBJECT('urlsplash', urlsplash, 'rgbaColor', rgbaColor,
        'appName', id_app)) FROM splash WHERE id_app = v_app), '[]'), '$')
    ))) AS splash;
  END IF;
END//

DELIMITER ;
