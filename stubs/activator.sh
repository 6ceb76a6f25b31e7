#!/bin/sh
# Stand-in for the activation program that the registry names: it activates nothing.
echo "activator stand-in started"
