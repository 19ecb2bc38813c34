#!/usr/bin/env bash
# Stand-in for Active Directory: stops the slapd that start.sh started, by its pid file.
LDAPDIR="${LDAPDIR:-/tmp/velneria-ad-standin}"
if [ -f "$LDAPDIR/slapd.pid" ]; then
    kill "$(cat "$LDAPDIR/slapd.pid")"
    rm -f "$LDAPDIR/slapd.pid"
fi
