#!/usr/bin/env bash
# Installs, configures and starts the stand-ins that the tests and the service reach (see README):
# SQL Server (PostgreSQL and psqlODBC behind stubs/sqlserver/front.py), the SMTP relays (aiosmtpd,
# stubs/mail/smtpd.py) and the route API (stubs/routeapi/server.py), with a local CA that the system
# and Mono trust. Run as root; safe to run twice.
set -eu
here=$(cd "$(dirname "$0")" && pwd)
top=$(dirname "$here")
export DEBIAN_FRONTEND=noninteractive

packages="postgresql odbc-postgresql unixodbc python3 python3-aiosmtpd openssl ca-certificates ca-certificates-mono"
if ! dpkg -s $packages >/dev/null 2>&1; then
    apt-get update -qq
    apt-get install -y -qq $packages >/dev/null
fi

# The host names written into the code, all on this machine.
for host in db.example dbserver.example db-server.example FRIMS-DATA frims-data.example 'webserver.example\SQLEXPRESS' \
            smtp.office.example mail.corp.example smtp.company.example smtp.example smtp.office365.com api.samsara.com; do
    awk -v h="$host" '$1 == "127.0.0.1" { for (i = 2; i <= NF; i++) if ($i == h) found = 1 } END { exit !found }' /etc/hosts ||
        printf '127.0.0.1\t%s\n' "$host" >> /etc/hosts
done

listening() { (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null; }

# PostgreSQL on 127.0.0.1:5433; every login from 127.0.0.1 is let in whatever its password.
pgbin=$(ls -d /usr/lib/postgresql/*/bin | sort -V | tail -n 1)
pgdata=/var/lib/postgresql/frims
if [ ! -s "$pgdata/PG_VERSION" ]; then
    install -d -o postgres -g postgres "$pgdata"
    su postgres -c "$pgbin/initdb -D $pgdata -U postgres -E UTF8 --locale=C.UTF-8 -A trust" >/dev/null
    printf 'local all all trust\nhost all all 127.0.0.1/32 trust\n' > "$pgdata/pg_hba.conf"
fi
if ! listening 5433; then
    # A server stopped with its machine leaves its lock files, whose PID may now be another process's.
    pid=$(head -n 1 "$pgdata/postmaster.pid" 2>/dev/null || true)
    if ! tr '\0' ' ' < "/proc/${pid:-0}/cmdline" 2>/dev/null | grep -q -- "-D $pgdata "; then
        rm -f "$pgdata/postmaster.pid" /tmp/.s.PGSQL.5433.lock
    fi
    su postgres -c "$pgbin/pg_ctl -D $pgdata -l $pgdata/server.log -w -o '-p 5433 -k /tmp -c listen_addresses=127.0.0.1' start" >/dev/null ||
        { tail -n 20 "$pgdata/server.log" >&2; exit 1; }
fi

# The logins of the connection strings, with schema dbo first; the databases and their schema.
psql="psql -h 127.0.0.1 -p 5433 -U postgres -v ON_ERROR_STOP=1 -q"
for role in sa '<db-user>'; do
    if [ -z "$($psql -d postgres -tAc "SELECT 1 FROM pg_roles WHERE rolname = '$role'")" ]; then
        $psql -d postgres -c "CREATE ROLE \"$role\" LOGIN SUPERUSER; ALTER ROLE \"$role\" SET search_path = dbo, public;"
    fi
done
for db in brims trackandtrace; do
    if [ -z "$($psql -d postgres -tAc "SELECT 1 FROM pg_database WHERE datname = '$db'")" ]; then
        $psql -d postgres -c "CREATE DATABASE $db OWNER sa"
        $psql -U sa -d "$db" -f "$top/db/$db.sql"
    fi
done

# psqlODBC registered under the driver name that the connection strings ask for.
if ! odbcinst -q -d -n "SQL Server" >/dev/null 2>&1; then
    printf '[SQL Server]\nDescription=PostgreSQL Unicode, behind the SQL Server stand-in\nDriver=%s\n' \
        "$(odbcinst -q -d -n "PostgreSQL Unicode" | sed -n 's/^Driver=//p')" > /tmp/frims-odbc.ini
    odbcinst -i -d -f /tmp/frims-odbc.ini >/dev/null
fi

# The front that speaks for SQL Server on 127.0.0.1:5432.
if ! listening 5432; then
    nohup /usr/bin/python3 "$here/sqlserver/front.py" 5432 5433 >/var/log/frims-sqlfront.log 2>&1 &
    for _ in $(seq 50); do listening 5432 && break; sleep 0.1; done
fi
# A local CA, trusted by the system and by Mono, signs the certificate of the TLS stand-ins.
state=/var/lib/frims-stubs
certs=$state/certs
if [ ! -s "$certs/server.crt" ]; then
    mkdir -p "$certs"
    openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=FRIMS stand-in CA" \
        -keyout "$certs/ca.key" -out "$certs/ca.crt" 2>/dev/null
    openssl req -newkey rsa:2048 -nodes -subj "/CN=smtp.office365.com" -keyout "$certs/server.key" -out "$certs/server.csr" 2>/dev/null
    printf 'subjectAltName=DNS:smtp.office365.com,DNS:api.samsara.com\nextendedKeyUsage=serverAuth\n' > "$certs/server.ext"
    openssl x509 -req -in "$certs/server.csr" -CA "$certs/ca.crt" -CAkey "$certs/ca.key" -CAcreateserial -days 3650 \
        -extfile "$certs/server.ext" -out "$certs/server.crt" 2>/dev/null
fi
if ! cmp -s "$certs/ca.crt" /usr/local/share/ca-certificates/frims-stubs-ca.crt; then
    cp "$certs/ca.crt" /usr/local/share/ca-certificates/frims-stubs-ca.crt
    update-ca-certificates >/dev/null 2>&1
    cert-sync --quiet /etc/ssl/certs/ca-certificates.crt >/dev/null
fi

# SMTP on 127.0.0.1:25 and :587 (STARTTLS); each message is kept in $state/mail.
if ! listening 25; then
    nohup /usr/bin/python3 "$here/mail/smtpd.py" "$state/mail" "$certs/server.crt" "$certs/server.key" >/var/log/frims-smtpd.log 2>&1 &
fi
# The route API on 127.0.0.1:443.
if ! listening 443; then
    nohup /usr/bin/python3 "$here/routeapi/server.py" "$certs/server.crt" "$certs/server.key" 443 >/var/log/frims-routeapi.log 2>&1 &
fi
for port in 25 587 443; do
    for _ in $(seq 100); do listening $port && break; sleep 0.1; done
    listening $port || { echo "stand-in on port $port did not start" >&2; exit 1; }
done
echo "stand-ins ready"
