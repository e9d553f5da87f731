// The Office host types (stubs/Office at build time) for every piece that names them.
global using Extensibility;
global using Microsoft.Office.Core;
