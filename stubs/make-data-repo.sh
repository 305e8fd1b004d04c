#!/usr/bin/env bash
# Stand-in for the remote git server that holds the game's design data: makes a local bare
# repository (branch main) holding the sample workbook data/GameData.xlsx, replacing any
# repository already there. The server clones it from REMOTE_URL and pushes excel.json back.
# Usage: bash stubs/make-data-repo.sh [path]   (default /tmp/game-data.git, the server's default REMOTE_URL)
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
remote=${1:-/tmp/game-data.git}
work=$(mktemp -d)
rm -rf "$remote"
git init -q --bare -b main "$remote"
git init -q -b main "$work"
cp "$root/data/GameData.xlsx" "$work/"
git -C "$work" add GameData.xlsx
git -C "$work" -c user.name=stub -c user.email=stub@localhost commit -qm "sample game data"
git -C "$work" push -q "$remote" main
rm -rf "$work"
echo "$remote"
