all: out/启动游戏.exe out/libkernel32.so
	mkdir -p out/转区
	cp stubs/启动游戏.exe.config stubs/randro.exe out/
	cp stubs/LRProc.exe stubs/LRHookx32.dll stubs/LRSubMenus.dll src/转区/LRConfig.xml out/转区/

out/启动游戏.exe: src/LaunchJa.cs
	mkdir -p out
	mcs -target:winexe -r:System.Windows.Forms.dll -out:$@ $<

out/libkernel32.so: stubs/kernel32.c
	mkdir -p out
	gcc -shared -fPIC -o $@ $<

check: all
	xvfb-run -a sh tests/run.sh

.PHONY: all check
