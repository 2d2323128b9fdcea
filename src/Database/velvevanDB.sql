-- velvevanDB for MariaDB: the tables and the procedures that the controllers call through ClsQry.
-- Loading it again keeps the data and replaces the procedures.
CREATE DATABASE IF NOT EXISTS velvevanDB CHARACTER SET utf8mb4;
USE velvevanDB;

CREATE USER IF NOT EXISTS 'prilaza'@'localhost' IDENTIFIED BY 'Prilaza2026';
GRANT ALL PRIVILEGES ON velvevanDB.* TO 'prilaza'@'localhost';

CREATE TABLE IF NOT EXISTS genero (idGenero INT PRIMARY KEY, Genero VARCHAR(30) NOT NULL);
INSERT IGNORE INTO genero VALUES (1, 'Femenino'), (2, 'Masculino'), (3, 'Otro');

CREATE TABLE IF NOT EXISTS tipoPago (idTipoPago INT PRIMARY KEY, TipoPago VARCHAR(50) NOT NULL);
INSERT IGNORE INTO tipoPago VALUES (1, 'Efectivo'), (2, 'Tarjeta de credito'), (3, 'Tarjeta de debito');

CREATE TABLE IF NOT EXISTS familia (idFamilia INT AUTO_INCREMENT PRIMARY KEY, idNegocio INT NOT NULL,
  Familia VARCHAR(100) NOT NULL);

CREATE TABLE IF NOT EXISTS categoria (idCategoria INT AUTO_INCREMENT PRIMARY KEY, nombre VARCHAR(100) NOT NULL,
  Descripcion INT, Dependencia INT, idNegocio INT NOT NULL);

CREATE TABLE IF NOT EXISTS cliente (idCliente INT AUTO_INCREMENT PRIMARY KEY, nombre VARCHAR(100), apellido1 VARCHAR(100),
  apellido2 VARCHAR(100), idGenero INT, telefono VARCHAR(20), email VARCHAR(150) NOT NULL UNIQUE, Pwd CHAR(64) NOT NULL,
  status INT NOT NULL DEFAULT 1, usuarioMedia INT, redMedia INT);

CREATE TABLE IF NOT EXISTS empleado (idEmpleado INT AUTO_INCREMENT PRIMARY KEY, nombre VARCHAR(100), apellido1 VARCHAR(100),
  apellido2 VARCHAR(100), telefono VARCHAR(20), idNegocio INT, CveEmpleado VARCHAR(50) NOT NULL UNIQUE, Pwd CHAR(64) NOT NULL);

CREATE TABLE IF NOT EXISTS ubicacion (idUbicacion INT AUTO_INCREMENT PRIMARY KEY, CveLocation INT, DesLocation VARCHAR(200),
  IDLocation INT, idNegocio INT NOT NULL, attending INT, Status INT NOT NULL DEFAULT 1, idOrden INT);

CREATE TABLE IF NOT EXISTS menu (idMenu INT AUTO_INCREMENT PRIMARY KEY, cveCarta INT, IdInventario INT, IdCategoria INT,
  IdExon INT, IdElaboraUb INT, IdHorario INT, nombre VARCHAR(100), descripcion VARCHAR(500), idDependencia INT, IdNegocio INT);

CREATE TABLE IF NOT EXISTS inventario (idInventario INT AUTO_INCREMENT PRIMARY KEY, nombre VARCHAR(100) NOT NULL,
  idTipoProd INT, idOrigenProd INT, idUnidades INT, idNegocio INT NOT NULL, idFamilia INT, cantidad INT,
  costo DECIMAL(12,2), precio DECIMAL(12,2), idProveedor VARCHAR(50), urlImg VARCHAR(500), tipoImg INT, idUsuario INT);

CREATE TABLE IF NOT EXISTS orden (idOrden INT AUTO_INCREMENT PRIMARY KEY, idUsuario INT, idCliente INT,
  idUbicacion INT NOT NULL, idNegocio INT, fecha DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP);

CREATE TABLE IF NOT EXISTS ordenDetalle (idDetalle INT AUTO_INCREMENT PRIMARY KEY, idOrden INT NOT NULL,
  idInventario INT NOT NULL, Cantidad INT NOT NULL, Precio DECIMAL(12,2), userAtiende VARCHAR(50), UserSurte VARCHAR(50));

CREATE TABLE IF NOT EXISTS pagoCliente (idPago INT AUTO_INCREMENT PRIMARY KEY, idCliente INT NOT NULL,
  idTipoPago INT NOT NULL, idNegocio INT);

CREATE TABLE IF NOT EXISTS tarjetaCliente (idTarjeta INT AUTO_INCREMENT PRIMARY KEY, tarjeta VARCHAR(19), chain INT,
  usuarioOpen INT, idCliente INT NOT NULL, tipoCard INT);

DELIMITER //

-- Catalog
CREATE OR REPLACE PROCEDURE SP_GetGenereSex()
  SELECT * FROM genero ORDER BY idGenero //

CREATE OR REPLACE PROCEDURE SP_getFamily()
  SELECT * FROM familia ORDER BY idFamilia //

CREATE OR REPLACE PROCEDURE SP_setFamily(IN IDBusiness INT, IN family VARCHAR(100))
BEGIN
  INSERT INTO familia (idNegocio, Familia) VALUES (IDBusiness, family);
  SELECT * FROM familia WHERE idFamilia = LAST_INSERT_ID();
END //

-- Category
CREATE OR REPLACE PROCEDURE SP_getAllCategoryByBusiness(IN Negocio INT)
  SELECT * FROM categoria c WHERE c.idNegocio = Negocio ORDER BY c.idCategoria //

CREATE OR REPLACE PROCEDURE SP_setAddCategory(IN nombre VARCHAR(100), IN Descripcion INT, IN Dependencia INT, IN IdNegocio INT)
BEGIN
  IF EXISTS (SELECT 1 FROM categoria c WHERE c.idNegocio = IdNegocio AND c.nombre = nombre) THEN
    SELECT 0 AS RESPONSESQL, NULL AS idCategoria;
  ELSE
    INSERT INTO categoria (nombre, Descripcion, Dependencia, idNegocio) VALUES (nombre, Descripcion, Dependencia, IdNegocio);
    SELECT 1 AS RESPONSESQL, LAST_INSERT_ID() AS idCategoria;
  END IF;
END //

-- Client: the rows given back never carry the password
CREATE OR REPLACE PROCEDURE SP_setClient(IN nombre VARCHAR(100), IN apellido1 VARCHAR(100), IN apellido2 VARCHAR(100),
  IN idGenero INT, IN telefono VARCHAR(20), IN Pwd VARCHAR(50), IN email VARCHAR(150))
BEGIN
  DECLARE newId INT DEFAULT NULL;
  IF NOT EXISTS (SELECT 1 FROM cliente c WHERE c.email = email) THEN
    INSERT INTO cliente (nombre, apellido1, apellido2, idGenero, telefono, email, Pwd)
      VALUES (nombre, apellido1, apellido2, idGenero, telefono, email, SHA2(Pwd, 256));
    SET newId = LAST_INSERT_ID();
  END IF;
  CALL SP_GetCteBusinessDataByID(newId);
END //

CREATE OR REPLACE PROCEDURE SP_GetCteBusinessDataByID(IN IDser INT)
  SELECT c.idCliente, c.nombre, c.apellido1, c.apellido2, c.idGenero, c.telefono, c.email, c.status, c.usuarioMedia, c.redMedia
  FROM cliente c WHERE c.idCliente = IDser //

CREATE OR REPLACE PROCEDURE SP_getAllCtesBusiness()
  SELECT c.idCliente, c.nombre, c.apellido1, c.apellido2, c.idGenero, c.telefono, c.email, c.status, c.usuarioMedia, c.redMedia
  FROM cliente c ORDER BY c.idCliente //

CREATE OR REPLACE PROCEDURE SP_setClientChangeStatus(IN ID INT, IN status INT)
BEGIN
  UPDATE cliente c SET c.status = status WHERE c.idCliente = ID;
  CALL SP_GetCteBusinessDataByID(ID);
END //

CREATE OR REPLACE PROCEDURE SP_setClientMediaMedia(IN ID INT, IN usuario INT, IN socialLogin INT)
BEGIN
  UPDATE cliente c SET c.usuarioMedia = usuario, c.redMedia = socialLogin WHERE c.idCliente = ID;
  CALL SP_GetCteBusinessDataByID(ID);
END //

-- Employee: the employee key is the first password
CREATE OR REPLACE PROCEDURE SP_SetEmployee(IN nombre VARCHAR(100), IN apellido1 VARCHAR(100), IN apellido2 VARCHAR(100),
  IN telefono VARCHAR(20), IN IdNegocio INT, IN CveEmployee VARCHAR(50))
BEGIN
  INSERT INTO empleado (nombre, apellido1, apellido2, telefono, idNegocio, CveEmpleado, Pwd)
    VALUES (nombre, apellido1, apellido2, telefono, IdNegocio, CveEmployee, SHA2(CveEmployee, 256));
  SELECT e.idEmpleado, e.nombre, e.apellido1, e.apellido2, e.telefono, e.idNegocio, e.CveEmpleado
  FROM empleado e WHERE e.idEmpleado = LAST_INSERT_ID();
END //

-- Sign-in
CREATE OR REPLACE PROCEDURE SP_GetEmployedData(IN user VARCHAR(50), IN password VARCHAR(50))
  SELECT e.idEmpleado, e.nombre, e.apellido1, e.apellido2, e.telefono, e.idNegocio, e.CveEmpleado
  FROM empleado e WHERE e.CveEmpleado = user AND e.Pwd = SHA2(password, 256) //

CREATE OR REPLACE PROCEDURE SP_GetCteBusinessData(IN user VARCHAR(150), IN password VARCHAR(50))
  CALL SP_GetCteBusinessDataByID((SELECT c.idCliente FROM cliente c WHERE c.email = user AND c.Pwd = SHA2(password, 256) AND c.status = 1)) //

-- Location: idOrden holds the open order that locks it
CREATE OR REPLACE PROCEDURE SP_setLocationOnBussines(IN CveLocation INT, IN DesLocation VARCHAR(200), IN IDLocation INT,
  IN IDBussiness INT, IN attending INT)
BEGIN
  INSERT INTO ubicacion (CveLocation, DesLocation, IDLocation, idNegocio, attending)
    VALUES (CveLocation, DesLocation, IDLocation, IDBussiness, attending);
  CALL SP_getLocationOnBussinessByID(LAST_INSERT_ID());
END //

CREATE OR REPLACE PROCEDURE SP_getLocationOnBussinessByID(IN idUbicacion INT)
  SELECT * FROM ubicacion u WHERE u.idUbicacion = idUbicacion //

CREATE OR REPLACE PROCEDURE SP_getLocationOnBussiness(IN idBussiness INT)
  SELECT * FROM ubicacion u WHERE u.idNegocio = idBussiness ORDER BY u.idUbicacion //

CREATE OR REPLACE PROCEDURE SP_setLocatioStatus(IN idubicacion INT, IN Status INT)
BEGIN
  UPDATE ubicacion u SET u.Status = Status WHERE u.idUbicacion = idubicacion;
  CALL SP_getLocationOnBussinessByID(idubicacion);
END //

CREATE OR REPLACE PROCEDURE SP_getOrderLocationDetail(IN idUbicacion INT, IN IdOrden INT)
  SELECT d.*, i.nombre FROM ordenDetalle d
  JOIN orden o ON o.idOrden = d.idOrden JOIN inventario i ON i.idInventario = d.idInventario
  WHERE o.idUbicacion = idUbicacion AND o.idOrden = IdOrden ORDER BY d.idDetalle //

-- Menu
CREATE OR REPLACE PROCEDURE SP_setCreateMenu(IN cveCarta INT, IN IdInventario INT, IN IdCategoria INT, IN IdExon INT,
  IN IdElaboraUb INT, IN IdHorario INT, IN nombre VARCHAR(100), IN descripcion VARCHAR(500), IN idDependencia INT, IN IdNegocio INT)
BEGIN
  INSERT INTO menu (cveCarta, IdInventario, IdCategoria, IdExon, IdElaboraUb, IdHorario, nombre, descripcion, idDependencia, IdNegocio)
    VALUES (cveCarta, IdInventario, IdCategoria, IdExon, IdElaboraUb, IdHorario, nombre, descripcion, idDependencia, IdNegocio);
  SELECT * FROM menu WHERE idMenu = LAST_INSERT_ID();
END //

-- Order
CREATE OR REPLACE PROCEDURE SP_setCreateOrder(IN idUsuario INT, IN idCliente INT, IN idUbicacion INT, IN Negocio INT)
BEGIN
  IF EXISTS (SELECT 1 FROM ubicacion u WHERE u.idUbicacion = idUbicacion AND u.idOrden IS NULL) THEN
    INSERT INTO orden (idUsuario, idCliente, idUbicacion, idNegocio) VALUES (idUsuario, idCliente, idUbicacion, Negocio);
    UPDATE ubicacion u SET u.idOrden = LAST_INSERT_ID() WHERE u.idUbicacion = idUbicacion;
    SELECT 1 AS RESPONSESQL, LAST_INSERT_ID() AS idOrden;
  ELSE
    SELECT 0 AS RESPONSESQL, NULL AS idOrden;
  END IF;
END //

CREATE OR REPLACE PROCEDURE SP_setOrdenOnLocation(IN idUsuario INT, IN idCliente INT, IN userAtiende VARCHAR(50),
  IN idUbicacion INT, IN idInventario INT, IN Cantidad INT, IN UserSurte VARCHAR(50), IN Negocio INT)
BEGIN
  DECLARE openOrder INT DEFAULT (SELECT u.idOrden FROM ubicacion u WHERE u.idUbicacion = idUbicacion);
  INSERT INTO ordenDetalle (idOrden, idInventario, Cantidad, Precio, userAtiende, UserSurte)
    SELECT openOrder, i.idInventario, Cantidad, i.precio, userAtiende, UserSurte FROM inventario i
    WHERE openOrder IS NOT NULL AND i.idInventario = idInventario AND i.idNegocio = Negocio;
  IF ROW_COUNT() = 0 THEN
    SELECT 0 AS RESPONSESQL, NULL AS idOrden;
  ELSE
    SELECT 1 AS RESPONSESQL, openOrder AS idOrden;
  END IF;
END //

CREATE OR REPLACE PROCEDURE SP_getOrder(IN IdOrder INT)
BEGIN
  SELECT * FROM orden WHERE idOrden = IdOrder;
  SELECT d.*, i.nombre FROM ordenDetalle d JOIN inventario i ON i.idInventario = d.idInventario
  WHERE d.idOrden = IdOrder ORDER BY d.idDetalle;
END //

-- Payment: SetPaymentByClient sends the client in id and the payment type in id_cliente
CREATE OR REPLACE PROCEDURE SP_getPaymentsType()
  SELECT * FROM tipoPago ORDER BY idTipoPago //

CREATE OR REPLACE PROCEDURE SP_SetPaymentByCliet(IN id INT, IN id_cliente INT, IN id_negocio INT)
BEGIN
  INSERT INTO pagoCliente (idCliente, idTipoPago, idNegocio) VALUES (id, id_cliente, id_negocio);
  SELECT * FROM pagoCliente WHERE idPago = LAST_INSERT_ID();
END //

CREATE OR REPLACE PROCEDURE SP_GetPaymentByCliet(IN id INT)
  SELECT p.*, t.TipoPago FROM pagoCliente p JOIN tipoPago t ON t.idTipoPago = p.idTipoPago
  WHERE p.idCliente = id ORDER BY p.idPago //

CREATE OR REPLACE PROCEDURE SP_GetPaymentByClietByBusiness(IN id_cliente INT, IN id_negocio INT)
  SELECT p.*, t.TipoPago FROM pagoCliente p JOIN tipoPago t ON t.idTipoPago = p.idTipoPago
  WHERE p.idCliente = id_cliente AND p.idNegocio = id_negocio ORDER BY p.idPago //

CREATE OR REPLACE PROCEDURE SP_SetAddCardClient(IN tarjeta VARCHAR(19), IN chain INT, IN usuarioOpen INT, IN idCliente INT, IN tipoCard INT)
BEGIN
  INSERT INTO tarjetaCliente (tarjeta, chain, usuarioOpen, idCliente, tipoCard) VALUES (tarjeta, chain, usuarioOpen, idCliente, tipoCard);
  SELECT * FROM tarjetaCliente WHERE idTarjeta = LAST_INSERT_ID();
END //

-- Product
CREATE OR REPLACE PROCEDURE SP_setProductoAddInventory(IN nombre VARCHAR(100), IN idTipoProd INT, IN idOrigenProd INT,
  IN idInidades INT, IN idNegocio INT, IN idFamilia INT, IN cantidad INT, IN costo DECIMAL(12,2), IN precio DECIMAL(12,2),
  IN idProveedor VARCHAR(50), IN urlIm VARCHAR(500), IN tipoImg INT, IN idUsuario INT)
BEGIN
  IF EXISTS (SELECT 1 FROM inventario i WHERE i.idNegocio = idNegocio AND i.nombre = nombre) THEN
    SELECT 0 AS RESPONSESQL, NULL AS idInventario;
  ELSE
    INSERT INTO inventario (nombre, idTipoProd, idOrigenProd, idUnidades, idNegocio, idFamilia, cantidad, costo, precio,
      idProveedor, urlImg, tipoImg, idUsuario)
      VALUES (nombre, idTipoProd, idOrigenProd, idInidades, idNegocio, idFamilia, cantidad, costo, precio,
      idProveedor, urlIm, tipoImg, idUsuario);
    SELECT 1 AS RESPONSESQL, LAST_INSERT_ID() AS idInventario;
  END IF;
END //

CREATE OR REPLACE PROCEDURE SP_getProductListByBusinees(IN IdBusiness INT)
  SELECT * FROM inventario i WHERE i.idNegocio = IdBusiness ORDER BY i.idInventario //

DELIMITER ;
