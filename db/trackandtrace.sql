-- Database TrackAndTrace (in PostgreSQL: trackandtrace), schema dbo: the proof-of-delivery data
-- that PodProMs reads through the PodInfoPro procedure. Loaded by stubs/setup.sh.
CREATE SCHEMA IF NOT EXISTS dbo;
SET search_path = dbo;

CREATE TABLE PodInfo (Probill varchar(15), Receiver varchar(30), DeliveredAt timestamp, SignPath varchar(150));

CREATE FUNCTION PodInfoPro(probill varchar)
RETURNS TABLE (Probill varchar, Receiver varchar, DeliveredAt timestamp, SignPath varchar)
LANGUAGE sql STABLE
AS $$ SELECT P.Probill, P.Receiver, P.DeliveredAt, P.SignPath FROM dbo.PodInfo AS P WHERE P.Probill = $1 $$;
