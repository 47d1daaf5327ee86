#!/usr/bin/env bash
# Stand-in for the Microsoft runtimes on Linux, not the runtimes themselves: lays out, as empty
# files, a .NET Desktop Runtime 9 folder with PresentationFramework.dll and a WebView2 version
# folder with msedgewebview2.exe, where JalbeTro.Prerequisites looks for them under Mono. Program
# Files resolves to the empty string there, so the desktop runtime is looked for relative to the
# working directory: pass each folder a program is started from (default: the current one).
# WebView2 goes under the local application data folder (XDG_DATA_HOME, else ~/.local/share).
set -euo pipefail
webview="${XDG_DATA_HOME:-$HOME/.local/share}/Microsoft/EdgeWebView/Application/120.0.0.0"
mkdir -p "$webview" && touch "$webview/msedgewebview2.exe"
for dir in "${@:-.}"; do
  desktop="$dir/dotnet/shared/Microsoft.WindowsDesktop.App/9.0.0"
  mkdir -p "$desktop" && touch "$desktop/PresentationFramework.dll"
done
