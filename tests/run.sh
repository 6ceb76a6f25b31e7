#!/usr/bin/env bash
# Builds both parts and runs them under Mono, each case with a registry folder of its own.
set -u
root=$(cd "$(dirname "$0")/.." && pwd)
if ! build=$(dotnet build "$root/InPrint.slnx" -nologo 2>&1); then
  echo "$build"; echo "0 passed, 1 failed"; exit 1
fi
generator=$root/001_InPrintManifestGenerator/bin/Debug/net48/InPrintManifestGenerator.exe
activator=$root/002_runinprintactivator/bin/Debug/net48/runinprintactivator.exe
tmp=$(mktemp -d)
trap 'rm -rf "$tmp"' EXIT
passed=0 failed=0

# setkey CASE KEY VALUES: writes the key HKLM\Software\Alvenia\Communicate_pt\In Print\KEY of CASE's registry.
setkey() {
  local dir="$tmp/$1/reg/LocalMachine/software/alvenia/communicate_pt/in print/$2"
  mkdir -p "$dir" && printf '<values>\n%s</values>\n' "$3" >"$dir/values.xml"
}

# run CASE EXE: runs EXE in CASE's working folder with CASE's registry; sets out and rc.
run() {
  mkdir -p "$tmp/$1/wd" "$tmp/$1/reg"
  out=$(cd "$tmp/$1/wd" && MONO_REGISTRY_PATH="$tmp/$1/reg" mono "$2" 2>&1)
  rc=$?
}

# program CASE: writes CASE's program.sh, which leaves the file started in CASE's folder when it runs.
program() {
  mkdir -p "$tmp/$1" && printf '#!/bin/sh\ntouch "%s/started"\n' "$tmp/$1" >"$tmp/$1/program.sh"
  chmod +x "$tmp/$1/program.sh"
}

# waitfor FILE: true once FILE exists, within five seconds.
waitfor() {
  for _ in $(seq 50); do [ -e "$1" ] && return 0; sleep 0.1; done
  return 1
}

generator_writes_manifest() {
  setkey all paths/directories '<value name="CommonCommunicateFolder" type="string">C:\Shared\</value>
<value name="InPrintProgramFolder" type="string">C:\Prog</value>
<value name="WidResources" type="string">C:\Wid</value>
<value name="AlveniaPictures" type="string">C:\Pics</value>
<value name="ResDir3" type="string">C:\Res3</value>
<value name="ResDir4" type="int">4</value>
'
  run all "$generator"
  [ $rc = 0 ] && [[ $out == *done ]] && diff <(cat "$tmp/all/wd/directories.xml"; echo) - <<'XML'
<manifest>
  <locale>Portuguese</locale>
  <directories>
    <InPrint2>
      <Environments>C:\Shared\Textos InVento</Environments>
      <SharedDocuments>C:\Shared\</SharedDocuments>
    </InPrint2>
    <ProgramLocale>C:\Prog\Language Databases\Interface Translations</ProgramLocale>
    <LangDatabases>C:\Prog\Language Databases</LangDatabases>
    <CommonProgramFiles>C:\Prog</CommonProgramFiles>
    <LegacyCommunicateFiles>C:\Shared\</LegacyCommunicateFiles>
    <LegacyAlveniaMyPics1>C:\Res3</LegacyAlveniaMyPics1>
    <LegacyAlveniaMyPics2>4</LegacyAlveniaMyPics2>
    <ProgramFiles>C:\Prog</ProgramFiles>
    <ProgramFilesRoot>$(ProgramFiles)/</ProgramFilesRoot>
    <AlveniaPictures>C:\Pics</AlveniaPictures>
    <WidResources>C:\Wid</WidResources>
  </directories>
  <modules>
    <InPrint2 version="2.80.770" />
  </modules>
</manifest>
XML
}

generator_without_key_writes_empty_paths() {
  run nokey "$generator"
  [ $rc = 0 ] || return 1
  local xml element
  xml=$(tr -d '\n' <"$tmp/nokey/wd/directories.xml" | sed 's/> *</></g')
  [[ $xml == *"<Environments>Textos InVento</Environments>"* ]] || return 1
  for element in SharedDocuments CommonProgramFiles LegacyCommunicateFiles LegacyAlveniaMyPics1 \
      LegacyAlveniaMyPics2 ProgramFiles AlveniaPictures WidResources; do
    [[ $xml == *"<$element></$element>"* ]] || return 1
  done
}

generator_reports_unwritable_manifest() {
  mkdir -p "$tmp/locked/wd/directories.xml"
  run locked "$generator"
  [ $rc = 1 ] && [[ $out == $'Generating manifest...\n'*"directories.xml"*$'\ndone' ]]
}

activator_starts_program() {
  program start
  setkey start activator "<value name=\"path\" type=\"string\">$tmp/start/program.sh</value>
"
  run start "$activator"
  [ $rc = 0 ] && waitfor "$tmp/start/started"
}

activator_fails_without_key_or_value() {
  run nokey2 "$activator"
  [ $rc = 1 ] || return 1
  program novalue
  setkey novalue activator "<value name=\"program\" type=\"string\">$tmp/novalue/program.sh</value>
"
  run novalue "$activator"
  sleep 1
  [ $rc = 1 ] && [ ! -e "$tmp/novalue/started" ]
}

for t in generator_writes_manifest generator_without_key_writes_empty_paths generator_reports_unwritable_manifest \
    activator_starts_program activator_fails_without_key_or_value; do
  if "$t"; then
    passed=$((passed + 1)); echo "ok - $t"
  else
    failed=$((failed + 1)); echo "FAIL - $t (exit $rc)"; echo "$out"
  fi
done
echo "$passed passed, $failed failed"
[ $failed = 0 ]
