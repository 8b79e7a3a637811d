#!/usr/bin/env bash
# Installs what the build and the tests need, builds every part into bin/ and runs the tests
# under Xvfb. Its last line is 'N passed, N failed'; it exits non-zero when the build or a test fails.
set -eu
cd "$(dirname "$0")"
if ! command -v mono >/dev/null || ! command -v xvfb-run >/dev/null || [ ! -f /usr/lib/mono/4.5/System.Windows.Forms.dll ]; then
  apt-get update
  DEBIAN_FRONTEND=noninteractive apt-get install -y mono-runtime mono-devel libmono-system-windows-forms4.0-cil xvfb xauth
fi
dotnet build TorrentBar.slnx -nologo -v quiet
gcc -shared -fPIC -O2 -Wall -o bin/libwininet.so stubs/wininet/wininet.c
set +e
xvfb-run -a mono "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" bin/Tests.dll -parallel none -noshadow 2>&1 | tee bin/tests.log
set -e
summary=$(grep -o 'Total: [0-9]*, Errors: [0-9]*, Failed: [0-9]*, Skipped: [0-9]*' bin/tests.log | tail -1)
[ -n "$summary" ] || { echo "0 passed, 1 failed"; exit 1; }
read -r total errors failed skipped <<<"$(echo "$summary" | tr -dc '0-9 ' | tr -s ' ')"
echo "$((total - errors - failed - skipped)) passed, $((errors + failed)) failed"
[ $((errors + failed)) -eq 0 ] && [ "$total" -gt 0 ]
