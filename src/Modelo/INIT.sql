-- Esquema de la base init: catálogo general y división geográfica, con las filas de
-- catálogo que busca InformacionSriRegistroCivilWS.
DROP TABLE IF EXISTS gen_division_geografica;
DROP TABLE IF EXISTS gen_catalogo_general;

CREATE TABLE gen_catalogo_general (
    id_catalogo_general bigserial PRIMARY KEY,
    id_catalogo_general_padre bigint REFERENCES gen_catalogo_general (id_catalogo_general),
    nemonico varchar(20) NOT NULL,
    nombre varchar(200) NOT NULL,
    borrado boolean NOT NULL DEFAULT false
);

CREATE TABLE gen_division_geografica (
    id_division_geografica bigserial PRIMARY KEY,
    id_division_geografica_padre bigint REFERENCES gen_division_geografica (id_division_geografica),
    nombre varchar(200) NOT NULL,
    borrado boolean NOT NULL DEFAULT false
);

INSERT INTO gen_catalogo_general (nemonico, nombre) VALUES
    ('ESTCIV', 'ESTADO CIVIL'),
    ('GEN', 'GENERO'),
    ('TIPPRS', 'TIPO DE PERSONA'),
    ('TIPCNTRB', 'TIPO DE CONTRIBUYENTE');

INSERT INTO gen_catalogo_general (id_catalogo_general_padre, nemonico, nombre)
SELECT grupo.id_catalogo_general, hijo.nemonico, hijo.nombre
FROM (VALUES
    ('ESTCIV', 'CAS', 'CASADO'),
    ('ESTCIV', 'SOL', 'SOLTERO'),
    ('GEN', 'MAS', 'MASCULINO'),
    ('GEN', 'FEM', 'FEMENINO'),
    ('TIPPRS', 'NAT', 'NATURAL'),
    ('TIPPRS', 'JUR', 'JURIDICA'),
    ('TIPCNTRB', 'NOR', 'NORMAL'),
    ('TIPCNTRB', 'ESP', 'ESPECIAL')
) AS hijo (grupo, nemonico, nombre)
JOIN gen_catalogo_general grupo ON grupo.nemonico = hijo.grupo AND grupo.id_catalogo_general_padre IS NULL;
