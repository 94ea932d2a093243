#!/usr/bin/env bash
# Builds GacInstall once, then runs GacInstall.exe under mono as a user does: each case in a
# fresh folder holding the program, its config and only the stand-ins it should use, with a
# GAC of its own (GAC_ROOT) so that the machine's GAC is left alone.
set -u
root=$(cd "$(dirname "$0")/.." && pwd)
tmp=$(mktemp -d); trap 'rm -rf "$tmp"' EXIT
passed=0 failed=0
dotnet build "$root/src" -o "$tmp/build" -nologo -v q > "$tmp/build.log" || { cat "$tmp/build.log"; echo "0 passed, 1 failed"; exit 1; }

# setup NAME STUB...: a run folder with the program, these stand-ins, and two strong-named
# libraries, one of them in a subfolder
setup() {
  local dir=$tmp/$1; shift
  mkdir -p "$dir/Assemblies/sub" && cd "$dir" || exit 1
  cp "$tmp/build/GacInstall.exe" .
  for stub in "$@"; do cp -L "$root/stubs/$stub" .; done
  cp -L /usr/lib/mono/4.5/Mono.Security.dll Assemblies/
  cp -L /usr/lib/mono/4.5/System.Numerics.dll Assemblies/sub/
  export GAC_ROOT=$dir/gac; mkdir -p "$GAC_ROOT"
}
# run KEY=VALUE...: writes GacInstall.exe.config with these appSettings and starts the program
run() {
  { echo '<configuration><appSettings>'
    for kv in "$@"; do echo "<add key=\"${kv%%=*}\" value=\"${kv#*=}\" />"; done
    echo '</appSettings></configuration>'; } > GacInstall.exe.config
  rm -f GacInstaller.log
  mono GacInstall.exe > /dev/null
}
in_gac() { gacutil -l "$1" -root "$GAC_ROOT" | grep "^$1, " > /dev/null; }
gac_empty() { ! in_gac Mono.Security && ! in_gac System.Numerics; }
both_in_gac() { in_gac Mono.Security && in_gac System.Numerics; }
entries() { grep -c "Error Details : $1" GacInstaller.log 2>/dev/null; }
check() {
  if [ "$2" = 0 ]; then passed=$((passed + 1)); echo "ok: $1"; else failed=$((failed + 1)); echo "FAILED: $1"; fi
}

setup install40 SyncGacutil_40.exe
run Type=Install AssemblyPath=Assemblies Framework=4.0
both_in_gac && [ ! -e GacInstaller.log ]
check "Install, Framework 4.0, through SyncGacutil_40.exe" $?

setup install20 SyncGacutil.exe
run Type=Install AssemblyPath=Assemblies Framework=2.0
both_in_gac
check "Install, Framework 2.0, through SyncGacutil.exe" $?

setup remove SyncGacutil_40.exe
run Type=Install AssemblyPath=Assemblies Framework=4.0
both_in_gac && run Type=REMOVE AssemblyPath=Assemblies Framework=4.0 && gac_empty
check "Remove, Type written REMOVE" $?

setup errors SyncGacutil_40.exe SyncGacutil.exe
run Type=Install AssemblyPath=Assemblies
[ "$(entries 'Configuration mismatched')" = 1 ] && gac_empty \
  && run Type=Add AssemblyPath=Assemblies Framework=4.0 && [ "$(entries 'Configuration mismatched')" = 2 ] && gac_empty \
  && run Type=Install AssemblyPath=Missing Framework=4.0 && [ "$(entries "Could not find a part of the path '$PWD/Missing'")" = 1 ] \
  && run Type=Install AssemblyPath=Assemblies Framework=4.5 && [ "$(entries '')" = 1 ] && gac_empty \
  && echo x > Assemblies/sub/Plain.dll && run Type=Install AssemblyPath=Assemblies Framework=4.0 \
  && [ "$(entries "Failure adding assembly Assemblies/sub/Plain.dll")" = 1 ] && both_in_gac
check "Errors: a setting left out, an unknown Type, a missing folder, an unknown Framework, a library gacutil refuses" $?

echo "$passed passed, $failed failed"
[ "$failed" = 0 ]
