-- Schema of the RÚIAN address search on PostgreSQL + PostGIS, as src/config/config.json names it.
CREATE EXTENSION IF NOT EXISTS postgis;

CREATE SCHEMA ruian;

-- FTS configuration: for each searchable dataset its full-text column and its JSON query template
-- (where/string/number, in PostgreSQL to_tsquery syntax).
CREATE TABLE ruian.fts_config (
    objectid serial PRIMARY KEY,
    table_name text NOT NULL,
    field_name text NOT NULL,
    config text NOT NULL
);

-- Address points: the label, the RÚIAN code used in the web link, the full-text vector kept from
-- the label, and the point in S-JTSK / Krovak East North.
CREATE TABLE ruian.adresni_mista (
    objectid serial PRIMARY KEY,
    adresa text NOT NULL,
    kod integer NOT NULL,
    fts tsvector GENERATED ALWAYS AS (to_tsvector('simple', adresa)) STORED,
    shape geometry(Point, 5514)
);

CREATE INDEX adresni_mista_fts ON ruian.adresni_mista USING gin (fts);

INSERT INTO ruian.fts_config (table_name, field_name, config) VALUES
    ('adresni_mista', 'fts', '{"where": "fts @@ to_tsquery(''simple'', ''{0}'')", "string": "{0}:*", "number": "{0}"}');
