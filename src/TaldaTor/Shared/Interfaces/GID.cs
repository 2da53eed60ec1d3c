// GID moved to stubs/Ancestry.PersonModel/GID.cs: the person model's items carry it, so it must live in
// that assembly. This file is left empty only because the build scripts list committed files; delete it.
