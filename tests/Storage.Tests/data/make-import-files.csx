// Makes the files the SAdmin jobs import (README "Storage Manager"): run from this folder with
//   csharp -r:<dir>/Valvabex.Generics.dll -r:<dir>/Valvabex.Security.dll -r:<dir>/Valvabex.Products.dll
//          -r:<dir>/Valvabex.Generics.Business.dll -r:<dir>/Valvabex.StorageManager.Contracts.dll make-import-files.csx
// where <dir> is SAdmin/bin/Debug.
using System.IO;
using Valvabex.Generics;
using Valvabex.Generics.Business;
using Valvabex.StorageManager.Contracts;

// -import raw-note.xml -raw
var note = new StoredItem((object)new Patch() { Name = "Raw note", Description = "imported with -raw" }) { ID = new Guid("11111111-0000-0000-0000-000000000001"), Name = "Raw note" };
File.WriteAllText("raw-note.xml", Serialization.ToXML(note));

// -import demo-product.xml -product   (then -patch -product <its ID>)
var product = new Valvabex.Products.Product() { ID = new Guid("22222222-0000-0000-0000-000000000002"), Name = "Demo product", ClassName = "Demo" };
File.WriteAllText("demo-product.xml", Serialization.ToXML(product));

// -import Demo.package : two notes, parent and child
var package = new Package() { Name = "Demo" };
package.Add(new StoredItem((object)new Patch() { Name = "Package parent" }) { ID = new Guid("33333333-0000-0000-0000-000000000003"), Name = "Package parent" });
package.Add(new StoredItem((object)new Patch() { Name = "Package child" }) { ID = new Guid("33333333-0000-0000-0000-000000000004"), Name = "Package child" });
string packageFile;
package.Serialize(out packageFile, "", "", false);

// -migrate legacy : one FileIO volume "Legacy" (folder legacy/Storage.Legacy/data/x/y/<id>.gz)
var legacy = new StoredItem((object)new Patch() { Name = "Legacy note" }) { ID = new Guid("44444444-0000-0000-0000-000000000005"), Name = "Legacy note" };
var legacyFile = legacy.ID.GetLocalReference(Path.Combine("legacy", "Storage.Legacy"));
Directory.CreateDirectory(Path.GetDirectoryName(legacyFile));
Serialization.ToFile(legacyFile, legacy, null);
Console.WriteLine("written: raw-note.xml demo-product.xml " + packageFile + " " + legacyFile);
