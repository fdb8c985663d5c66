#!/bin/sh
# Runs the built launcher as a user would: from stubs/, with fresh data and temp folders and no input.
cd "$(dirname "$0")/../stubs" || exit 1
export XDG_DATA_HOME="$(mktemp -d)" TMPDIR="$(mktemp -d)"
passed=0 failed=0
run() { out=$(mono ../src/bin/Debug/net48/Launcher.exe "$@" </dev/null 2>&1); rc=$?; }
# check NAME EXIT TEXT [CONDITION]: the last run exited with EXIT, printed TEXT and CONDITION holds.
check() {
  if [ "$rc" = "$2" ] && printf '%s' "$out" | grep -qF -- "$3" && eval "${4:-true}"; then passed=$((passed + 1))
  else failed=$((failed + 1)); printf 'FAIL: %s (exit %s)\n%s\n' "$1" "$rc" "$out"; fi
}

run --verify-only
check "--verify-only passes and places nothing" 0 "PASS:" '[ -z "$(ls -A "$XDG_DATA_HOME")" ]'
run --bad
check "an unsupported argument is refused" 1 "可用：--verify-only / --preview / --ui-preview"

for start in Install: Preview:--preview UiPreview:--ui-preview; do
  run ${start#*:}
  pkg=$(echo "$XDG_DATA_HOME"/*/packages/1.1.1)
  check "${start%%:*} places or reuses the package and runs Install.ps1" 0 "Install.ps1: ${start%%:*} in $pkg/windows" \
    '[ -f "$pkg/SHA256SUMS" ] && [ -f "$pkg/windows/Install.ps1" ] && [ -z "$(ls -A "$TMPDIR")" ]'
done

echo '# changed' >> "$pkg/windows/Install.ps1"
run --preview
check "a changed placed file fails its check" 1 "资源校验失败"
(cd "$pkg" && sha256sum windows/Install.ps1 > SHA256SUMS)
run
check "a placed copy that differs is refused and asks for Enter" 1 "不一致" 'printf "%s" "$out" | grep -qF "按回车退出"'

rm -rf "$XDG_DATA_HOME" "$TMPDIR"
echo "$passed passed, $failed failed"
[ "$failed" = 0 ]
