# Stand-in for the UI script, which is not part of this source: prints the arguments it was given
# and its working folder, and exits with the number given after -ExitCode (0 without one).
$code = 0
for ($i = 0; $i -lt $args.Count; $i++) { if ($args[$i] -eq '-ExitCode') { $code = [int]$args[$i + 1] } }
"arguments: $args"
"folder: $PWD"
exit $code
