#!/usr/bin/env bash
# Stand-in for Active Directory: starts Debian's slapd (OpenLDAP) on ldap://localhost:3389/ with a fresh
# database, the schema in ad.schema and the entries in seed.ldif. Anyone may read and write, since
# ADUpdater binds without credentials. Stop it with stop.sh.
set -euo pipefail
HERE="$(cd "$(dirname "$0")" && pwd)"
LDAPDIR="${LDAPDIR:-/tmp/velneria-ad-standin}"
URL=ldap://localhost:3389/

[ -f "$LDAPDIR/slapd.pid" ] && bash "$HERE/stop.sh"
rm -rf "$LDAPDIR"
mkdir -p "$LDAPDIR/db"
cat > "$LDAPDIR/slapd.conf" <<CONF
include /etc/ldap/schema/core.schema
include $HERE/ad.schema
pidfile $LDAPDIR/slapd.pid
modulepath /usr/lib/ldap
moduleload back_mdb
allow update_anon
access to * by * write

database mdb
suffix "DC=VelneRia,DC=com"
directory $LDAPDIR/db
CONF

slapd -f "$LDAPDIR/slapd.conf" -h "$URL"
for attempt in $(seq 50); do
    ldapsearch -x -H "$URL" -b "" -s base >/dev/null 2>&1 && break
    sleep 0.2
done
ldapadd -x -H "$URL" -f "$HERE/seed.ldif" >/dev/null
echo "Active Directory stand-in on $URL"
