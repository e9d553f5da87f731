#!/usr/bin/env bash
# Stand-in for CALSATRO's update server (phanmem.example). It builds the add-in with the given
# version, makes a release folder (ver.txt and CalsaTro-<version>.zip with the add-in's files) and
# serves it on 127.0.0.1 only, with Python's http.server. Point the add-in at it with the value
# UpdateUrl = http://127.0.0.1:<port>/ under HKCU\Software\CalsaTro.
# Usage: stubs/update-server.sh 1.5.0 8765
set -euo pipefail
ver=${1:?"version, e.g. 1.5.0"}
port=${2:-8765}
root=$(cd "$(dirname "$0")/.." && pwd)
tmp=$(mktemp -d)
trap 'rm -rf "$tmp"' EXIT

# Build from a copy of the sources, so build/ and the projects' obj/ folders stay as they are.
mkdir -p "$tmp/src/stubs"
cp -r "$root/Directory.Build.props" "$root/CalsaTro.Core" "$root/CalsaTro.Addin" "$tmp/src/"
cp -r "$root/stubs/Office" "$tmp/src/stubs/"
find "$tmp/src" -type d \( -name obj -o -name bin \) -prune -exec rm -rf {} +
dotnet build "$tmp/src/CalsaTro.Addin/CalsaTro.Addin.csproj" -nologo -v q \
  -p:Version="$ver" -p:AssemblyVersion="$ver.0" -p:FileVersion="$ver.0" >"$tmp/build.log" \
  || { grep -E "error" "$tmp/build.log" | sort -u; exit 1; }

mkdir -p "$tmp/release"
printf '%s\n- Bản %s dựng từ mã nguồn hiện tại\n- Phát hành thử qua máy chủ cập nhật giả lập\n' "$ver" "$ver" >"$tmp/release/ver.txt"
(cd "$tmp/src/build" && zip -q "$tmp/release/CalsaTro-$ver.zip" CalsaTro.Addin.dll CalsaTro.Core.dll)
echo "Phục vụ bản $ver tại http://127.0.0.1:$port/ (ver.txt, CalsaTro-$ver.zip)"
cd "$tmp/release"
python3 -m http.server "$port" --bind 127.0.0.1
