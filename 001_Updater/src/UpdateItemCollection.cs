using System;
using System.Collections.Generic;

namespace Updater
{
	/// <summary>
	/// A typed list of the update items read from the updater's configuration file.
	/// </summary>
	internal class UpdateItemCollection : List<UpdateItem>
	{
	}
}
