# make test: builds the native stand-ins and the solution, then runs all tests under Mono.
NUGET_PACKAGES ?= $(HOME)/.nuget/packages
XUNIT = $(NUGET_PACKAGES)/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe

test: build
	LD_LIBRARY_PATH=$(CURDIR)/stubs/native MONO_IOMAP=all mono $(XUNIT) Tests/bin/Debug/net48/Tests.dll -noshadow

build:
	$(MAKE) -C stubs/native
	dotnet build Security.slnx

.PHONY: test build
