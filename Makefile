PTYSERIAL = $(CURDIR)/stubs/ptyserial.so

stubs/ptyserial.so: stubs/ptyserial.c
	gcc -shared -fPIC -o $@ $< -ldl

test: stubs/ptyserial.so
	LD_PRELOAD=$(PTYSERIAL) xvfb-run -a dotnet test tests

run: stubs/ptyserial.so
	dotnet build src
	python3 stubs/obd1_device.py /tmp/obd1 & DEVICE=$$!; \
	LD_PRELOAD=$(PTYSERIAL) mono src/bin/Debug/net48/OBD1Monitor.exe; \
	kill $$DEVICE

.PHONY: test run
