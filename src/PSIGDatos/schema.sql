-- Tablas de la base de la empresa que lee CondicionesLib (SQLite).
CREATE TABLE condicion (codigo TEXT PRIMARY KEY, descripcion TEXT, entidadbase TEXT, stringcondicion TEXT);
CREATE TABLE condiciones_cab (condicion TEXT PRIMARY KEY, descripcion TEXT);
CREATE TABLE condiciones_lin (condicion TEXT NOT NULL, diferenciador INT NOT NULL, fila INT NOT NULL, campo TEXT, tipo TEXT,
    comp1 TEXT, comp2 TEXT, valoralfa TEXT, valornume DECIMAL(18,2) NOT NULL DEFAULT 0, PRIMARY KEY (condicion, diferenciador, fila));
CREATE TABLE entidadpsig (entidad TEXT PRIMARY KEY, entidadpsigjson TEXT);
CREATE TABLE parstk (codigo TEXT PRIMARY KEY, caractfami INT NOT NULL, caractgrupo INT NOT NULL, caractsubgrupo INT NOT NULL);
CREATE TABLE facturas_cabezal (fecha DATETIME NOT NULL, tipodoc TEXT NOT NULL, numero DECIMAL(18,0) NOT NULL, moneda TEXT,
    total DECIMAL(18,2) NOT NULL DEFAULT 0, cliente TEXT, vendedor INT, condfact TEXT, tdatoaux1 TEXT, sdatoaux1 TEXT, fdatoaux1 DATETIME,
    PRIMARY KEY (fecha, tipodoc, numero));
CREATE TABLE facturas_enlaces (fecha DATETIME NOT NULL, tipodoc TEXT NOT NULL, numero DECIMAL(18,0) NOT NULL, fila INT NOT NULL,
    tipodocrel TEXT, numerorel DECIMAL(18,0) NOT NULL DEFAULT 0, fecharel DATETIME NOT NULL, PRIMARY KEY (fecha, tipodoc, numero, fila));
CREATE TABLE facturas_linea (fecha DATETIME NOT NULL, tipodoc TEXT NOT NULL, numero DECIMAL(18,0) NOT NULL, fila INT NOT NULL,
    codlinea TEXT, servicio TEXT, rubro TEXT, familia TEXT, cantidad DECIMAL(18,2) NOT NULL DEFAULT 0, importe DECIMAL(18,2) NOT NULL DEFAULT 0,
    PRIMARY KEY (fecha, tipodoc, numero, fila));
CREATE TABLE creditos_cab (numerocredito DECIMAL(18,0) PRIMARY KEY, fecha DATETIME NOT NULL, tipodoc TEXT NOT NULL, numero DECIMAL(18,0) NOT NULL);
CREATE TABLE creditos_lin (numerocredito DECIMAL(18,0) NOT NULL, fila INT NOT NULL, concepto TEXT, importe DECIMAL(18,2) NOT NULL DEFAULT 0,
    moneda TEXT, cuotas INT NOT NULL DEFAULT 0, tasa DECIMAL(18,4) NOT NULL DEFAULT 0, plazo INT NOT NULL DEFAULT 0, fechavto DATETIME NOT NULL,
    PRIMARY KEY (numerocredito, fila));

-- Metadatos de las entidades (GenericClases.PSIGEntidadPSIG): sus campos y sus relaciones navegables.
INSERT INTO entidadpsig (entidad, entidadpsigjson) VALUES
('facturas_cabezal', '{"Campos":[{"NombreCampo":"fecha"},{"NombreCampo":"tipodoc"},{"NombreCampo":"numero"},{"NombreCampo":"moneda"},{"NombreCampo":"total"},{"NombreCampo":"cliente"},{"NombreCampo":"vendedor"},{"NombreCampo":"condfact"},{"NombreCampo":"tdatoaux1"},{"NombreCampo":"sdatoaux1"},{"NombreCampo":"fdatoaux1"}],
 "ListaRelaciones":[{"EntidadNavegable":"facturas_enlaces","TablaDestino":"facturas_enlaces","CamposJoin":[{"Origen":"fecha","Destino":"fecha"},{"Origen":"tipodoc","Destino":"tipodoc"},{"Origen":"numero","Destino":"numero"}]}]}'),
('facturas_enlaces', '{"Campos":[{"NombreCampo":"fecha"},{"NombreCampo":"tipodoc"},{"NombreCampo":"numero"},{"NombreCampo":"fila"},{"NombreCampo":"tipodocrel"},{"NombreCampo":"numerorel"},{"NombreCampo":"fecharel"}],"ListaRelaciones":[]}'),
('facturas_linea', '{"Campos":[{"NombreCampo":"fecha"},{"NombreCampo":"tipodoc"},{"NombreCampo":"numero"},{"NombreCampo":"fila"},{"NombreCampo":"codlinea"},{"NombreCampo":"servicio"},{"NombreCampo":"rubro"},{"NombreCampo":"familia"},{"NombreCampo":"cantidad"},{"NombreCampo":"importe"}],
 "ListaRelaciones":[{"EntidadNavegable":"facturas_cabezal","TablaDestino":"facturas_cabezal","CamposJoin":[{"Origen":"fecha","Destino":"fecha"},{"Origen":"tipodoc","Destino":"tipodoc"},{"Origen":"numero","Destino":"numero"}]}]}'),
('creditos_cab', '{"Campos":[{"NombreCampo":"numerocredito"},{"NombreCampo":"fecha"},{"NombreCampo":"tipodoc"},{"NombreCampo":"numero"}],
 "ListaRelaciones":[{"EntidadNavegable":"facturas_cabezal","TablaDestino":"facturas_cabezal","CamposJoin":[{"Origen":"fecha","Destino":"fecha"},{"Origen":"tipodoc","Destino":"tipodoc"},{"Origen":"numero","Destino":"numero"}]}]}'),
('creditos_lin', '{"Campos":[{"NombreCampo":"numerocredito"},{"NombreCampo":"fila"},{"NombreCampo":"concepto"},{"NombreCampo":"importe"},{"NombreCampo":"moneda"},{"NombreCampo":"cuotas"},{"NombreCampo":"tasa"},{"NombreCampo":"plazo"},{"NombreCampo":"fechavto"}],
 "ListaRelaciones":[{"EntidadNavegable":"creditos_cab","TablaDestino":"creditos_cab","CamposJoin":[{"Origen":"numerocredito","Destino":"numerocredito"}]}]}');
