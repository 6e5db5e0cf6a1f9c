#!/bin/sh
# Builds libFbxRead.so, the stand-in for the native FbxRead.dll reader (FbxReadNet,
# FbxReadApi.cs), over Debian's Assimp (libassimp-dev).
# Usage: build.sh <output folder>   (default: current folder)
set -e
out="${1:-.}"
mkdir -p "$out"
here="$(cd "$(dirname "$0")" && pwd)"
g++ -O2 -std=c++14 -shared -fPIC -fvisibility=hidden -Wall \
    -o "$out/libFbxRead.so" "$here/fbxread.cpp" -lassimp
