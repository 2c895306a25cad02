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
        function upload() {
            if (!$('#form1').form('validate')) return;
            var name = $('#Name').textbox('getValue');
            $.post('UserHandler.ashx', { action: 'IsSubNameExist', SubName: name }, function (data) {
                if (data.IsExist[0].TypeId == '1') {
                    $.messager.alert('Upload', 'The name ' + name + ' is taken.', 'warning');
                    return;
                }
                var file = $('#File')[0].files[0];
                var form = new FormData($('#form1')[0]);
                form.append('FileName', file ? file.name : '');
                $.ajax({
                    url: 'UserHandler.ashx?action=UploadFile', type: 'POST', data: form, processData: false, contentType: false,
                    success: function () { $.messager.alert('Upload', 'The upload of ' + name + ' is done.', 'info'); }
                });
            }, 'json');
        }
        function deleteFile() {
            if (!$('#Name').textbox('isValid')) return;
            $.post('UserHandler.ashx', { action: 'DeleteFile', Name: $('#Name').textbox('getValue') }, function () {
                $.messager.alert('Delete', 'The document is deleted.', 'info');
            });
        }
    </script>
</head>
<body>
    <form id="form1" runat="server">
        <div style="display:flex;gap:10px">
            <table id="grid" class="easyui-datagrid" title="Users" style="width:500px;height:340px"
                data-options="url:'UserHandler.ashx?action=List',fitColumns:true,pagination:true,singleSelect:true,toolbar:'#tb'">
                <thead>
                    <tr>
                        <th data-options="field:'UserName',width:200">UserName</th>
                        <th data-options="field:'Password',width:200">Password</th>
                    </tr>
                </thead>
            </table>
            <div class="easyui-panel" title="Documents" style="width:300px;padding:10px">
                <p><input id="Name" name="Name" class="easyui-textbox" data-options="label:'Name:',required:true" style="width:100%" /></p>
                <p><input id="FileType" name="FileType" class="easyui-combobox" style="width:100%"
                    data-options="label:'FileType:',url:'UserHandler.ashx?action=GetFileType',valueField:'FileType',textField:'FileType',editable:false,required:true" /></p>
                <p><input id="File" name="File" type="file" /></p>
                <a href="javascript:void(0)" class="easyui-linkbutton" onclick="upload()">Upload</a>
                <a href="javascript:void(0)" class="easyui-linkbutton" onclick="deleteFile()">Delete</a>
            </div>
        </div>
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
