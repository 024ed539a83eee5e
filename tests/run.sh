#!/bin/sh
# Starts out/启动游戏.exe in fresh game folders, with stubs/ on PATH, on the display that
# xvfb-run gives, and checks its exit code, the files it leaves and what the game stand-in printed.
root=$(cd "$(dirname "$0")/.." && pwd)
PATH="$root/stubs:$PATH"
work=$(mktemp -d)
passed=0
failed=0

# setup NAME: a game folder copied from out/ and an empty local app data, both for case NAME.
setup() {
    game="$work/$1/游戏"
    mkdir -p "$work/$1/data"
    cp -R "$root/out" "$game"
    export XDG_DATA_HOME="$work/$1/data"
    cache="$XDG_DATA_HOME/RSLocale"
    log="$work/$1/log"
}

# launch plain|box [VAR=VALUE...]: runs the launcher, and the game it starts, for at most 30 s;
# with box, waits for its message box and closes it with Return, failing when none opens.
launch() {
    kind=$1
    shift
    env "$@" timeout 30 sh -c '(mono "$0"; echo "exit $?") 2>&1 | cat' "$game/启动游戏.exe" > "$log" &
    pid=$!
    status=0
    if [ "$kind" = box ]; then
        n=0
        until xdotool search --onlyvisible --name '' getwindowname %@ 2>/dev/null | grep -qx 书包症候群; do
            n=$((n + 1))
            [ $n -lt 40 ] || { status=1; break; }
            sleep 0.5
        done
        [ $status = 0 ] && xdotool key Return
    fi
    wait $pid
    return $status
}

started() {
    grep -qxF "randro.exe started as $1/randro.exe in $1 with LC_ALL=ja_JP.UTF-8" "$log"
}

case_no_game() {
    setup no_game
    rm "$game/randro.exe"
    launch box && grep -qx 'exit 1' "$log" && [ ! -e "$cache" ]
}

case_code_page_932() {
    setup code_page_932
    launch plain LC_ALL=ja_JP.UTF-8 && grep -qx 'exit 0' "$log" && started "$game" && [ ! -e "$cache" ]
}

cached() {
    for file in LRProc.exe LRHookx32.dll LRSubMenus.dll LRConfig.xml; do
        cmp -s "$game/转区/$file" "$cache/$file" || return 1
    done
    [ -L "$cache/game" ] && [ "$(cd "$cache/game" && pwd -P)" = "$game" ] && started "$cache/game"
}

case_emulated() {
    setup emulated
    launch plain LC_ALL=zh_CN.UTF-8 && grep -qx 'exit 0' "$log" && cached || return 1
    # A later run replaces a link left pointing at a former game folder.
    echo '<!-- changed -->' >> "$game/转区/LRConfig.xml"
    mkdir "$work/emulated/former"
    rm "$cache/game" && ln -s "$work/emulated/former" "$cache/game"
    launch plain LC_ALL=zh_CN.UTF-8 && grep -qx 'exit 0' "$log" && cached
}

# A user whose local app data path is not ASCII gets the shared app data folder (/usr/share under Mono).
case_non_ascii_user() {
    setup 用户
    cache=/usr/share/RSLocale
    rm -rf "$cache"
    launch plain LC_ALL=zh_CN.UTF-8 && grep -qx 'exit 0' "$log" && cached
}

case_missing_emulator_file() {
    setup missing_emulator_file
    rm "$game/转区/LRSubMenus.dll"
    launch box LC_ALL=zh_CN.UTF-8 && grep -qx 'exit 1' "$log" && ! grep -q 'randro.exe started' "$log"
}

case_folder_in_link_place() {
    setup folder_in_link_place
    mkdir -p "$cache/game"
    echo save > "$cache/game/save.dat"
    launch box LC_ALL=zh_CN.UTF-8 && grep -qx 'exit 1' "$log" && ! grep -q 'randro.exe started' "$log" &&
        [ ! -L "$cache/game" ] && [ "$(cat "$cache/game/save.dat")" = save ]
}

for name in no_game code_page_932 emulated non_ascii_user missing_emulator_file folder_in_link_place; do
    if "case_$name"; then
        passed=$((passed + 1))
        echo "ok - $name"
    else
        failed=$((failed + 1))
        echo "FAIL - $name"
        cat "$log"
    fi
done
rm -rf "$work" /usr/share/RSLocale
echo "$passed passed, $failed failed"
[ $failed = 0 ]
