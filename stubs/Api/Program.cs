// Stand-in of the app's own server (cannot be had here): starts Api.Server, e.g.
//   dotnet run --project stubs/Api -- --urls http://127.0.0.1:5080 --seed stubs/Api/seed.json [--uploads DIR]
Api.Server.Create(args).Run();
