<%@ Page Language="C#" Inherits="EasyUIDemo.Index" %>
<!DOCTYPE html>
<html>
<head>
    <title>Users</title>
    <link rel="stylesheet" href="node_modules/jquery-easyui/css/easyui.css" />
    <script src="node_modules/jquery-easyui/js/jquery.min.js"></script>
    <script src="node_modules/jquery-easyui/js/jquery.easyui.min.js"></script>
    <script>
        function add() {
            $.post('UserHandler.ashx', {
                action: 'Add',
                username: $('#username').textbox('getValue'),
                password: $('#password').textbox('getValue')
            }, function () {
                $('#dlg').dialog('close');
                $('#grid').datagrid('reload');
            });
        }
        function logout() {
            $.post('UserHandler.ashx', { action: 'Logout' }, function () {
                location.href = '_Default.aspx';
            });
        }
    </script>
</head>
<body>
    <form id="form1" runat="server">
        <table id="grid" class="easyui-datagrid" title="Users" style="width:500px;height:340px"
            data-options="url:'UserHandler.ashx?action=List',fitColumns:true,pagination:true,singleSelect:true,toolbar:'#tb'">
            <thead>
                <tr>
                    <th data-options="field:'UserName',width:200">UserName</th>
                    <th data-options="field:'Password',width:200">Password</th>
                </tr>
            </thead>
        </table>
        <div id="tb">
            <a href="javascript:void(0)" class="easyui-linkbutton" data-options="plain:true" onclick="$('#dlg').dialog('open')">Add</a>
            <a href="javascript:void(0)" class="easyui-linkbutton" data-options="plain:true" onclick="logout()">Logout</a>
        </div>
        <div id="dlg" class="easyui-dialog" title="Add user" style="width:300px;padding:10px"
            data-options="closed:true,modal:true,buttons:[{text:'Save',handler:add}]">
            <p><input id="username" class="easyui-textbox" data-options="label:'User name:'" style="width:100%" /></p>
            <p><input id="password" class="easyui-textbox" data-options="label:'Password:'" style="width:100%" /></p>
        </div>
    </form>
</body>
</html>
