// The project's generated Easy Save 2 handler for VitaSavePage: its twenty entries in order.
public class ES2UserType_VitaSavePage : ES2Type
{
	public ES2UserType_VitaSavePage() : base(typeof(VitaSavePage)) { }

	/// <summary>
	/// Writes entries 0 to 19 one after another. Read takes them back by position alone, so both
	/// methods must keep the same order and count. Any change to either alters the layout of pages
	/// saved before it.
	/// </summary>
	public override void Write(object obj, ES2Writer writer)
	{
		VitaSavePage data = (VitaSavePage)obj;
		writer.Write(data.entry0);
		writer.Write(data.entry1);
		writer.Write(data.entry2);
		writer.Write(data.entry3);
		writer.Write(data.entry4);
		writer.Write(data.entry5);
		writer.Write(data.entry6);
		writer.Write(data.entry7);
		writer.Write(data.entry8);
		writer.Write(data.entry9);
		writer.Write(data.entry10);
		writer.Write(data.entry11);
		writer.Write(data.entry12);
		writer.Write(data.entry13);
		writer.Write(data.entry14);
		writer.Write(data.entry15);
		writer.Write(data.entry16);
		writer.Write(data.entry17);
		writer.Write(data.entry18);
		writer.Write(data.entry19);
	}

	/// <summary>
	/// Builds a new page on each call rather than filling an existing one.
	/// </summary>
	public override object Read(ES2Reader reader)
	{
		VitaSavePage data = new VitaSavePage();
		// Each call takes the next entry in the order Write produced them.
		data.entry0 = reader.Read<VitaSaveEntry>();
		data.entry1 = reader.Read<VitaSaveEntry>();
		data.entry2 = reader.Read<VitaSaveEntry>();
		data.entry3 = reader.Read<VitaSaveEntry>();
		data.entry4 = reader.Read<VitaSaveEntry>();
		data.entry5 = reader.Read<VitaSaveEntry>();
		data.entry6 = reader.Read<VitaSaveEntry>();
		data.entry7 = reader.Read<VitaSaveEntry>();
		data.entry8 = reader.Read<VitaSaveEntry>();
		data.entry9 = reader.Read<VitaSaveEntry>();
		data.entry10 = reader.Read<VitaSaveEntry>();
		data.entry11 = reader.Read<VitaSaveEntry>();
		data.entry12 = reader.Read<VitaSaveEntry>();
		data.entry13 = reader.Read<VitaSaveEntry>();
		data.entry14 = reader.Read<VitaSaveEntry>();
		data.entry15 = reader.Read<VitaSaveEntry>();
		data.entry16 = reader.Read<VitaSaveEntry>();
		data.entry17 = reader.Read<VitaSaveEntry>();
		data.entry18 = reader.Read<VitaSaveEntry>();
		data.entry19 = reader.Read<VitaSaveEntry>();
		// Runs on every read, only once all twenty entries are assigned, so it sees the complete
		// page; Write has no matching step.
		data.Initialize(true);
		return data;
	}
}
