#!/usr/bin/env bash
# Builds the library, its tests and its example, then runs the tests under Mono with NUnit 2.6,
# against the Active Directory stand-in in stubs/ldap.
set -euo pipefail
cd "$(dirname "$0")"

TESTPROJECT=test/VelneRia.ADGroupManagerTest

dotnet build "$TESTPROJECT" -nologo
dotnet build example/SyncGroups -nologo
bash stubs/ldap/start.sh
trap 'bash stubs/ldap/stop.sh' EXIT
nunit-console -nologo -noresult "$TESTPROJECT/bin/Debug/net48/ADGroupManagerTest.dll"
