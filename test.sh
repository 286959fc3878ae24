#!/usr/bin/env bash
# Builds the solution and runs the tests under Mono and Xvfb; extra arguments go to the xunit runner.
# -noappdomain: under Mono, unloading the tests' AppDomain at the end could deadlock the runner.
set -uo pipefail
cd "$(dirname "$0")"
dotnet build LannoNex.sln -nologo -v q || exit 1
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
tmp=$(mktemp -d)
mkdir -p "$tmp/registry" "$tmp/home"
export MONO_IOMAP=all MONO_REGISTRY_PATH="$tmp/registry"
HOME="$tmp/home" xvfb-run -a -s "-screen 0 1280x1024x24" mono --debug "$runner" tests/bin/Debug/net48/LannoNex.Tests.dll \
    -nologo -parallel none -noappdomain -xml "$tmp/results.xml" "$@"
rc=$?
if [ ! -s "$tmp/results.xml" ]; then echo "no test results were written"; exit 1; fi
python3 - "$tmp/results.xml" <<'PY' || rc=1
import sys, xml.etree.ElementTree as E
a = list(E.parse(sys.argv[1]).getroot().iter('assembly'))
p = sum(int(x.get('passed')) for x in a); f = sum(int(x.get('failed')) + int(x.get('errors', 0)) for x in a)
print(f"{p} passed, {f} failed")
sys.exit(1 if f or not p else 0)
PY
rm -rf "$tmp"
exit $rc
