#!/bin/sh
# Builds libOsgRead.so, the stand-in for the native OsgRead.dll (IxneVex, OsgReadApi.cs),
# over Debian's OpenSceneGraph (libopenscenegraph-dev; openscenegraph for the osgDB plugins).
# Usage: build.sh <output folder>   (default: current folder)
# -z nodelete: Mono dlcloses the library at shutdown; unloaded, it would drop the last hold on
# libosgDB, which then unmaps itself while the Registry's exit destructor closes the plugins (SIGSEGV).
set -e
out="${1:-.}"
mkdir -p "$out"
here="$(cd "$(dirname "$0")" && pwd)"
g++ -O2 -std=c++14 -shared -fPIC -fvisibility=hidden -Wall -Wl,-z,nodelete \
    -o "$out/libOsgRead.so" "$here/osgread.cpp" -losg -losgDB
