# Stand-in for the UI script, which is not part of this source: prints the arguments it was given
# besides -ExitCode and its working folder, and exits with the number after -ExitCode (0 without one).
param([int]$ExitCode)
"arguments: $args"
"folder: $PWD"
exit $ExitCode
