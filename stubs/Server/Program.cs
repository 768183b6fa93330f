// Stand-in for the GaldaLin web service: answers from a data folder (one folder per app).
GaldaLin.TouchApp.Server.WebService.Build(args).Run();
