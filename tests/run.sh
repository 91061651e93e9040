#!/usr/bin/env bash
# Builds the program and runs it under Mono as a user would: the exe in a folder of its own,
# SystemRoot pointing at a copy of the stand-in Windows folder in stubs/.
set -u
top=$(cd "$(dirname "$0")/.." && pwd)
dotnet build "$top/src" -c Release -nologo -v q >/dev/null || { echo "build failed"; exit 1; }
tmp=$(mktemp -d); chmod 755 "$tmp"; trap 'rm -rf "$tmp"' EXIT
passed=0 failed=0

# fresh NAME [APP]: the exe in APP (else $tmp/NAME/app), a copy of the stand-in in $tmp/NAME/win
fresh() {
	dir=$tmp/$1; app=${2:-$dir/app}; win=$dir/win
	mkdir -p "$app" && cp -r "$top/stubs/Windows" "$win"
	cp "$top/src/bin/Release/net48/CopyNETFiles_BartPE.exe"* "$app/"
}

# run ARGS [KEY...]: runs the exe in a terminal; before each key it waits, keeps the output so far
# in $log.N and notes whether the program still runs, then types the key. Output in $out.
run() {
	local args=$1 n=0 k; shift; log=$dir/log
	{ for k in "$@"; do
		sleep 3; n=$((n + 1)); cp "$log" "$log.$n"
		pgrep -f "mono $app" >/dev/null && echo WAITING >> "$log.$n"
		printf %s "$k"
	done; sleep 1; } | env TERM=xterm HOME="$app" SystemRoot="$win" MONO_IOMAP=all timeout 30 \
		script -qefc "mono $app/CopyNETFiles_BartPE.exe $args" "$log" >/dev/null
	rc=$?; out=$(tr -d '\r' < "$log")
}

check() { # check NAME CONDITION...
	local name=$1; shift
	if "$@"; then passed=$((passed + 1)); else failed=$((failed + 1)); echo "FAILED: $name"; printf '%s\n' "$out" | tail -n 12; fi
}
has() { grep -qF -- "$2" <<< "$1"; }
tree() { (cd "$app/files" && find . -type f | sort | tr '\n' ' '); }
whole=$(printf './%s ' Assembly/GAC_32/mscorlib.dll \
	Assembly/GAC_MSIL/System/2.0.0.0__b77a5c561934e089/System.dll \
	Assembly/NativeImages_v2.0.50727_32/mscorlib.ni.dll Microsoft.NET/Framework/netfxsbs10.hkf \
	Microsoft.NET/Framework/v1.0.3705/installutil.exe.config Microsoft.NET/Framework/v1.0.3705/mscormmc.cfg \
	Microsoft.NET/Framework/v1.0.3705/mscormmc.dll Microsoft.NET/Framework/v1.0.3705/regsvcs.exe.config \
	Microsoft.NET/Framework/v1.1.4322/gacutil.exe.config Microsoft.NET/Framework/v1.1.4322/regsvcs.exe.config \
	Microsoft.NET/Framework/v2.0.50727/CONFIG/machine.config Microsoft.NET/Framework/v2.0.50727/mscorwks.dll \
	mscoree.dll mscorees.dll mscorier.dll mscories.dll)

# 1. Unattended copy: the named files only, the setup subtree skipped, no key awaited
fresh unattended
echo extra > "$win/Microsoft.NET/Framework/v1.0.3705/extra.dll"
echo extra > "$win/Microsoft.NET/Framework/v1.1.4322/extra.dll"
run /NoPrompts
check "unattended copy" eval '[ $rc = 0 ] && has "$out" "Finished successfully!" && ! has "$out" "Press any key" && [ "$(tree)" = "$whole" ]'

# 2. Unattended re-copy over an earlier copy, the switch in other case
echo stale > "$app/files/Assembly/stale.dll"; rm "$app/files/mscoree.dll"
run /noprompts
check "unattended re-copy" eval '[ $rc = 0 ] && has "$out" "Deleting old files..." && [ "$(tree)" = "$whole" ]'

# 3. With prompts: a key before and after the copy; Y/N over an earlier copy
fresh prompts
run "" k k
check "prompted copy waits for keys" eval '[ $rc = 0 ] && has "$(< $log.1)" "Press any key to begin" && has "$(< $log.1)" WAITING &&
	! has "$(< $log.1)" Copying && has "$(< $log.2)" "Finished successfully!" && has "$(< $log.2)" WAITING && [ "$(tree)" = "$whole" ]'
echo kept > "$app/files/kept.dll"
run "" x n
check "N keeps the earlier copy" eval '[ $rc = 0 ] && [ $(grep -c "Enter Y for Yes" <<< "$out") = 2 ] && ! has "$out" Deleting &&
	! has "$out" "Press any key" && [ -f "$app/files/kept.dll" ]'
run "" Y k
check "Y copies again" eval '[ $rc = 0 ] && has "$out" "Deleting old files..." && has "$out" "Finished successfully!" && [ "$(tree)" = "$whole" ]'

# 4. Errors
fresh missing
rm "$win/system32/mscories.dll"
run /NoPrompts
check "missing file" eval 'has "$out" "Unknown exception occured!" && has "$out" FileNotFoundException &&
	[ -f "$app/files/mscorier.dll" ] && ! has "$out" "Finished successfully!"'

long=$(printf 'd%.0s' {1..200}); fresh toolong "$tmp/toolong/$long/$long"
deep=$win/Assembly/GAC_MSIL; while [ ${#deep} -lt 3800 ]; do deep=$deep/$long; done
mkdir -p "$deep" && echo deep > "$deep/deep.dll"
run /NoPrompts
check "path too long" eval 'has "$out" "The Path of a File is too long!" && ! has "$out" "Finished successfully!"'

fresh unreadable; chmod 777 "$app"
echo locked > "$win/Assembly/GAC_32/locked.dll"; echo locked > "$win/Assembly/GAC_32/a.config.cch.1"
chmod 000 "$win/Assembly/GAC_32/locked.dll" "$win/Assembly/GAC_32/a.config.cch.1"
out=$(cd "$app" && HOME=$app SystemRoot=$win MONO_IOMAP=all timeout 30 \
	setpriv --reuid=nobody --regid=nogroup --clear-groups mono CopyNETFiles_BartPE.exe /NoPrompts 2>&1)
check "unreadable files" eval 'grep -q "^Could not copy File: .*GAC_32.locked\.dll$" <<< "$out" && ! has "$out" cch &&
	has "$out" "Finished successfully!" && [ "$(tree)" = "$whole" ]'

echo "$passed passed, $failed failed"
[ "$failed" = 0 ]
