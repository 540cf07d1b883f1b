#!/usr/bin/env bash
# STAND-IN for the Windows environment that the library expects, on a machine without Windows.
# Usage: stubs/winenv.sh COMMAND [ARGS...]   (after a build of the solution)
# It makes a fresh folder that stands for C:\Windows (windir) with Fonts\ holding the fonts Windows ships
# with, a Mono registry (MONO_REGISTRY_PATH) with HKLM\SOFTWARE\Microsoft\Windows NT\CurrentVersion\Fonts,
# a user profile (HOME, TMPDIR), sets MONO_IOMAP=all for the Windows paths the code builds, starts the
# download site (stubs/DownloadSite) serving $DOWNLOAD_SITE (default: an empty folder, exported) with
# http_proxy pointed at it, and runs the command under xvfb-run for Windows Forms.
set -e
here=$(cd "$(dirname "$0")" && pwd)
root=$(mktemp -d)
trap 'kill $site_pid 2>/dev/null; rm -rf "$root"' EXIT

export MONO_IOMAP=all
export windir=$root/Windows
mkdir -p "$windir/Fonts"
cp /usr/share/fonts/truetype/dejavu/DejaVuSansMono.ttf "$windir/Fonts/"
export MONO_REGISTRY_PATH=$root/registry
mkdir -p "$MONO_REGISTRY_PATH/LocalMachine/software/microsoft/windows nt/currentversion/fonts"

export NUGET_PACKAGES=${NUGET_PACKAGES:-$HOME/.nuget/packages} DOTNET_CLI_HOME=${DOTNET_CLI_HOME:-$HOME}
export HOME=$root/home TMPDIR=$root/temp
mkdir -p "$HOME" "$TMPDIR"

export DOWNLOAD_SITE=$(realpath "${DOWNLOAD_SITE:-$root/site}")
mkdir -p "$DOWNLOAD_SITE"
mono "$here/DownloadSite/bin/Debug/net48/DownloadSite.exe" "$DOWNLOAD_SITE" > "$root/site.port" &
site_pid=$!
for i in $(seq 100); do [ -s "$root/site.port" ] && break; sleep 0.1; done
export http_proxy=http://127.0.0.1:$(head -1 "$root/site.port")/

xvfb-run -a "$@"
